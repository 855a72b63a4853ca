using System;
namespace TelneMex{
/// <summary>
/// Serialized memory of a failed or spent attempt under one key: how often it failed, when it was
/// last tried and the planning time in seconds before which it is not tried again.
/// </summary>
[Serializable]public class AttemptMemory{public string key;public int failures;public double lastSeconds,retryAfter;}
}
