/// <summary>
/// Requires one parameterless Initialize method.
/// </summary>
internal interface IInitializable { void Initialize(); }
