namespace VELVADOR.Llm.Client;

/// <summary>POST v1/embed response: one vector per input, in order.</summary>
public sealed record EmbedResponse(string Model, IReadOnlyList<float[]> Embeddings);
