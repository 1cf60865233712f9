namespace VELVADOR.Llm.Client;

/// <summary>Một ứng viên biển số xe đã đọc + hợp lệ-hoá; <paramref name="Confidence"/> là phiếu đồng thuận 0–1.</summary>
public sealed record PlateCandidate(
    string Text,
    string Formatted,
    bool Valid,
    double Confidence,
    int Votes,
    string Layout,
    OcrBox? Box);
