namespace VELVADOR.Llm.Client;

/// <summary>One hit of POST v1/vectors/search, best first.</summary>
public sealed record VectorSearchHit(string Id, double Score, string? Text);
