/// <summary>
/// Declares the enums for teams, crew roles, countries, weather and languages.
/// </summary>
public enum Team { Player, Enemy }

public enum CrewRole { Commander, Gunner, Driver }

public enum Country { USSR, Germany }

public enum WeatherKind { Clear, Fog, Night, Rain }

public enum Lang { RU, EN, ZH }
