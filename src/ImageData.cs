using System.Text.Json.Serialization;

namespace VELVADOR.Llm.Client;

/// <summary>A single generated image in a <see cref="ImageGenerateResponse"/>.</summary>
/// <param name="B64Json">Base64-encoded image bytes, when returned that way.</param>
/// <param name="Url">Hosted URL of the image, when returned that way.</param>
public sealed record ImageData(string? B64Json, string? Url)
{
    /// <summary>
    /// Both fields are nullable and a response may fill either one, so check both.
    /// </summary>
    [JsonPropertyName("b64_json")]
    public string? B64Json { get; init; } = B64Json;

    [JsonPropertyName("url")]
    public string? Url { get; init; } = Url;
}
