/// <summary>
/// The class a car races in.
/// </summary>
public enum CarClass
{
}
