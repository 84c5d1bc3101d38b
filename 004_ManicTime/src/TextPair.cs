/// <summary>
/// Holds two strings as a pair, with no logic of its own.
/// </summary>
internal class TextPair
{
	public string FirstText { get; set; }
	public string SecondText { get; set; }
}
