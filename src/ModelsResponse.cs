namespace VELVADOR.Llm.Client;

/// <summary>GET v1/models response: the model ids the service serves.</summary>
public sealed record ModelsResponse(IReadOnlyList<string> Models);
