namespace VELVADOR.Llm.Client;

/// <summary>POST v1/vectors/upsert response: how many points were upserted.</summary>
public sealed record VectorUpsertResponse(int Upserted);
