/*
 * Fractional pixel crop region given by two corner points and carried in OcrRequest.Region.
 */
namespace VELVADOR.Llm.Client;

/// <summary>Pixel-coordinate OCR region — x1/y1/x2/y2.</summary>
public sealed record OcrRegion(double X1, double Y1, double X2, double Y2)
{
    public double X1 { get; init; } = X1;

    public double Y1 { get; init; } = Y1;

    /// <summary>
    /// No ordering is enforced between corners.
    /// </summary>
    public double X2 { get; init; } = X2;

    public double Y2 { get; init; } = Y2;
}
