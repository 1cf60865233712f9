namespace VELVADOR.Llm.Client;

/// <summary>OCR request body.</summary>
/// <param name="Image">Image to recognize.</param>
/// <param name="Languages">OCR languages, e.g. <c>"eng"</c> or <c>"eng+spa"</c>.</param>
/// <param name="Mode">OCR mode.</param>
/// <param name="Region">Pixel region to crop before OCR.</param>
/// <param name="MinConfidence">Minimum confidence.</param>
/// <param name="Psm">Page-segmentation mode.</param>
/// <param name="CharWhitelist">Restricts recognized characters.</param>
public sealed record OcrRequest(
    string Image,
    string? Languages = null,
    string? Mode = null,
    OcrRegion? Region = null,
    double? MinConfidence = null,
    int? Psm = null,
    string? CharWhitelist = null)
{
    /// <summary>
    /// With no JsonPropertyName here, wire names follow the serializer's naming policy. For
    /// example, camelCase gives "charWhitelist" and no policy gives "CharWhitelist".
    /// </summary>
    public string Image { get; init; } = Image;

    public string? Languages { get; init; } = Languages;

    public string? Mode { get; init; } = Mode;

    public OcrRegion? Region { get; init; } = Region;

    /// <summary>
    /// No range check is made here, so the value is sent as given.
    /// </summary>
    public double? MinConfidence { get; init; } = MinConfidence;

    public int? Psm { get; init; } = Psm;

    public string? CharWhitelist { get; init; } = CharWhitelist;
}
