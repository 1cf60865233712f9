/*
 * Typed HTTP client that sends JSON requests to the service and turns its replies into response
 * records. Each public method names a relative path and hands off to PostAsync, except the model
 * list, which uses a GET. PostAsync serializes the body with shared web-default options. ReadAsync
 * then either throws LlmClientException for a non-success reply or deserializes the content. The
 * byte-array OCR and plate overloads base64-encode the image and call the request-based overloads.
 * Relative paths need the injected HttpClient to have a base address.
 */
using System.Net.Http.Json;
using System.Text.Json;

namespace VELVADOR.Llm.Client;

/// <summary>Ném khi request HTTP không thành công — giữ nguyên status code máy chủ trả.</summary>
public sealed class LlmClientException : Exception
{
    /// <summary>
    /// The numeric HTTP status, which is a success code such as 200 when the failure is a null JSON
    /// body rather than an error reply.
    /// </summary>
    public int StatusCode { get; }

    public LlmClientException(int statusCode, string message) : base(message)
    {
        StatusCode = statusCode;
    }
}

/// <summary>Client typed gọi VELVADOR.Llm qua HTTP/JSON.</summary>
public sealed class LlmClient
{
    private readonly HttpClient _http;

    // Chung mọi instance — HttpClient và options thread-safe.
    private static readonly JsonSerializerOptions JsonOpts = new(JsonSerializerDefaults.Web);

    public LlmClient(HttpClient http)
    {
        _http = http;
    }

    public Task<ChatResponse> ChatAsync(ChatRequest request, CancellationToken ct = default)
        => PostAsync<ChatRequest, ChatResponse>("v1/chat", request, ct);

    public Task<EmbedResponse> EmbedAsync(EmbedRequest request, CancellationToken ct = default)
        => PostAsync<EmbedRequest, EmbedResponse>("v1/embed", request, ct);

    /// <summary>
    /// This endpoint's reply is a bare JSON array of hits, not an object wrapper.
    /// </summary>
    public Task<VectorSearchHit[]> VectorSearchAsync(VectorSearchRequest request, CancellationToken ct = default)
        => PostAsync<VectorSearchRequest, VectorSearchHit[]>("v1/vectors/search", request, ct);

    public Task<VectorUpsertResponse> VectorUpsertAsync(VectorUpsertRequest request, CancellationToken ct = default)
        => PostAsync<VectorUpsertRequest, VectorUpsertResponse>("v1/vectors/upsert", request, ct);

    public async Task<ModelsResponse> GetModelsAsync(CancellationToken ct = default)
    {
        // The using disposes the response only after ReadAsync has finished reading its content.
        using var resp = await _http.GetAsync("v1/models", ct);
        return await ReadAsync<ModelsResponse>(resp, ct);
    }

    public Task<ImageGenerateResponse> GenerateImageAsync(ImageGenerateRequest request, CancellationToken ct = default)
        => PostAsync<ImageGenerateRequest, ImageGenerateResponse>("v1/images/generations", request, ct);

    public Task<OcrResponse> OcrAsync(OcrRequest request, CancellationToken ct = default)
        => PostAsync<OcrRequest, OcrResponse>("v1/ocr", request, ct);

    /// <summary>Tiện ích: mã hoá ảnh thành base64 rồi gọi OCR.</summary>
    public Task<OcrResponse> OcrAsync(
        byte[] image, string? languages = null, string? mode = null,
        OcrRegion? region = null, double? minConfidence = null, CancellationToken ct = default)
        => OcrAsync(new OcrRequest(
            Convert.ToBase64String(image), languages, mode, region, minConfidence), ct);

    public Task<PlateResponse> PlateAsync(PlateRequest request, CancellationToken ct = default)
        => PostAsync<PlateRequest, PlateResponse>("v1/ocr/plate", request, ct);

    /// <summary>Tiện ích: mã hoá ảnh thành base64 rồi nhận dạng biển số.</summary>
    public Task<PlateResponse> PlateAsync(
        byte[] image, OcrRegion? region = null, int? maxCandidates = null,
        CancellationToken ct = default)
        => PlateAsync(new PlateRequest(Convert.ToBase64String(image), region, maxCandidates), ct);

    private async Task<TResp> PostAsync<TReq, TResp>(string path, TReq body, CancellationToken ct)
    {
        // Web defaults write camelCase property names and read them case-insensitively.
        using var resp = await _http.PostAsJsonAsync(path, body, JsonOpts, ct);
        return await ReadAsync<TResp>(resp, ct);
    }

    private static async Task<TResp> ReadAsync<TResp>(HttpResponseMessage resp, CancellationToken ct)
    {
        if (!resp.IsSuccessStatusCode)
        {
            // The error body is read as plain text, so a non-JSON error page still ends up in the
            // exception message.
            var body = await resp.Content.ReadAsStringAsync(ct);
            throw new LlmClientException(
                (int)resp.StatusCode,
                $"LLM service trả {(int)resp.StatusCode} {resp.ReasonPhrase}: {body}");
        }

        // A reply whose body is the JSON literal null deserializes to null and is turned into an
        // exception that carries the success status.
        return await resp.Content.ReadFromJsonAsync<TResp>(JsonOpts, ct)
               ?? throw new LlmClientException((int)resp.StatusCode, "LLM service trả body rỗng.");
    }
}
