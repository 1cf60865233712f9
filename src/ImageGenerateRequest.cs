using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VELVADOR.Llm.Client;

/// <summary>OpenAI-compatible POST /v1/images/generations request.</summary>
/// <remarks>Extra backend body fields flow through <see cref="Extra"/>.</remarks>
/// <param name="Model">Model ID, e.g. <c>"openai/gpt-image-1.5"</c>.</param>
/// <param name="Prompt">Text prompt for the image.</param>
/// <param name="N">Number of images to generate.</param>
/// <param name="Size">Image size, e.g. <c>"1024x1024"</c>.</param>
/// <param name="Quality">Image quality, e.g. <c>"high"</c>.</param>
/// <param name="Background">Image background, e.g. <c>"transparent"</c>.</param>
/// <param name="OutputFormat">Output format, e.g. <c>"png"</c>.</param>
public sealed record ImageGenerateRequest(
    string Model,
    string Prompt,
    int? N = null,
    string? Size = null,
    string? Quality = null,
    string? Background = null,
    string? OutputFormat = null)
{
    /// <summary>
    /// Each property is redeclared from its parameter so the JSON name attribute lands on the
    /// property. These wire names hold whatever naming policy the serializer uses.
    /// </summary>
    [JsonPropertyName("model")]
    public string Model { get; init; } = Model;

    [JsonPropertyName("prompt")]
    public string Prompt { get; init; } = Prompt;

    /// <summary>
    /// Null optional fields are written as JSON null unless the serializer options ignore nulls.
    /// </summary>
    [JsonPropertyName("n")]
    public int? N { get; init; } = N;

    [JsonPropertyName("size")]
    public string? Size { get; init; } = Size;

    [JsonPropertyName("quality")]
    public string? Quality { get; init; } = Quality;

    [JsonPropertyName("background")]
    public string? Background { get; init; } = Background;

    [JsonPropertyName("output_format")]
    public string? OutputFormat { get; init; } = OutputFormat;

    /// <summary>
    /// Entries are written as extra top-level body fields, and unmatched fields land here when
    /// reading.
    /// </summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement>? Extra { get; init; }
}
