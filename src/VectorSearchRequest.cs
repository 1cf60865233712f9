namespace VELVADOR.Llm.Client;

/// <summary>POST v1/vectors/search request. <paramref name="TopK"/> null → the server's default.</summary>
public sealed record VectorSearchRequest(string Collection, float[] Vector, int? TopK = null);
