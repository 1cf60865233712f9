namespace VELVADOR.Llm.Client;

/// <summary>POST v1/chat response: the model's reply.</summary>
public sealed record ChatResponse(string Model, ChatMessage Message);
