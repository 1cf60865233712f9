/*
 * Holds an image-generation reply, binding the JSON keys created and data to these properties
 * through JsonPropertyName.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace VELVADOR.Llm.Client;

/// <summary>OpenAI-compatible POST /v1/images/generations response.</summary>
public sealed record ImageGenerateResponse(long Created, IReadOnlyList<ImageData> Data)
{
    [JsonPropertyName("created")]
    public long Created { get; init; } = Created;

    /// <summary>
    /// Entries may have both B64Json and Url null.
    /// </summary>
    [JsonPropertyName("data")]
    public IReadOnlyList<ImageData> Data { get; init; } = Data;
}
