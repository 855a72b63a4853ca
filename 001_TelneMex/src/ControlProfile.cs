/*
 * Serializable key bindings, each pairing an id and display label with a Unity KeyCode, collected
 * in ControlProfile's list.
 */
using System;using System.Collections.Generic;using System.Linq;using UnityEngine;
namespace TelneMex{[Serializable]public class ControlBinding{public string id,label;public KeyCode key;public ControlBinding(string id,string label,KeyCode key){this.id=id;this.label=label;this.key=key;}}
[Serializable]public class ControlProfile{public List<ControlBinding>bindings=new List<ControlBinding>();}
}
