namespace VELVADOR.Llm.Client;

/// <summary>Một dòng chữ nhận dạng được — toạ độ tính ở chiều cao gốc của ảnh.</summary>
public sealed record OcrLine(string Text, double Confidence, OcrBox? Box);

/// <summary>Kết quả nhận dạng chữ — toạ độ hộp tính ở chiều cao gốc của ảnh.</summary>
public sealed record OcrResponse(
    string Text,
    IReadOnlyList<OcrLine> Lines,
    int Width,
    int Height,
    string Engine,
    string Languages,
    string Mode,
    long ElapsedMs);
