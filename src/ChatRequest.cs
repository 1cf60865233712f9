namespace VELVADOR.Llm.Client;

/// <summary>One chat message; <paramref name="Role"/> is "system", "user" or "assistant".</summary>
public sealed record ChatMessage(string Role, string Content);

/// <summary>POST v1/chat request body.</summary>
public sealed record ChatRequest(string Model, IReadOnlyList<ChatMessage> Messages);
