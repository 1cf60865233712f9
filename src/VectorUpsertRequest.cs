namespace VELVADOR.Llm.Client;

/// <summary>One stored vector with its id and, optionally, its text.</summary>
public sealed record VectorPoint(string Id, float[] Vector, string? Text = null);

/// <summary>POST v1/vectors/upsert request body.</summary>
public sealed record VectorUpsertRequest(string Collection, IReadOnlyList<VectorPoint> Points);
