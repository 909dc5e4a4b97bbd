/// <summary>
/// Lists module identifiers and three module states, each numbered from zero in declaration order.
/// </summary>
public enum ModuleId { Engine, Turret, Gun, Ammo, Fuel, Radio }
public enum ModState { Ok, Damaged, Broken }
