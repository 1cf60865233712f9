namespace VELVADOR.Llm.Client;

/// <summary>Kết quả nhận dạng biển số — toạ độ hộp tính ở chiều cao gốc của ảnh.</summary>
public sealed record PlateResponse(
    IReadOnlyList<PlateCandidate> Plates,
    PlateCandidate? Best,
    int Width,
    int Height,
    int Located,
    long ElapsedMs);
