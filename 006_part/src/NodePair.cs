/// <summary>
/// Groups two tree node references into one object, kept as First and Second.
/// </summary>
internal sealed class NodePair
{
    internal HuffmanNode First;
    internal HuffmanNode Second;
}
