namespace VELVADOR.Llm.Client;

/// <summary>Yêu cầu biển số xe. <paramref name="MaxCandidates"/> null → dùng mặc định máy chủ.</summary>
public sealed record PlateRequest(string Image, OcrRegion? Region = null, int? MaxCandidates = null);
