namespace VELVADOR.Llm.Client;

/// <summary>POST v1/embed request body: the texts to embed.</summary>
public sealed record EmbedRequest(string Model, IReadOnlyList<string> Input);
