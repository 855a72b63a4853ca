using Xunit;

namespace TelneMex.Tests;

/// <summary>
/// The game's own rule checks: each builds its own world and throws on the first broken rule.
/// They share static state (the loaded locations), so they stay in one class and run one by one.
/// </summary>
public class RuleChecks
{
    [Fact] public void SurvivorDecisions() => SurvivorDecisionChecks.Run();
    [Fact] public void Development() => DevelopmentChecks.Run();
    [Fact] public void Realtime() => RealtimeChecks.Run();
    [Fact] public void HudRoster() => HudChecks.Roster();
    [Fact] public void IncidentProfiles() => SurvivorEngine.CheckIncidentProfiles();
}
