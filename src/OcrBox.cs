/*
 * Immutable integer pixel box for recognized text, compared by value as a record.
 */
namespace VELVADOR.Llm.Client;

/// <summary>Pixel-coordinate box of recognized text — left/top/right/bottom.</summary>
public sealed record OcrBox(int Left, int Top, int Right, int Bottom)
{
    public int Left { get; init; } = Left;

    public int Top { get; init; } = Top;

    /// <summary>
    /// Right is not checked against Left.
    /// </summary>
    public int Right { get; init; } = Right;

    public int Bottom { get; init; } = Bottom;
}
