/*
 * Checks that LlmClient sends each call with the right HTTP method, path and JSON body, and parses
 * the service's JSON replies, with a fake HttpMessageHandler in place of the network. Each test
 * gets its client from Client, which pairs it with a Handler that records the last request and
 * answers with a fixed status and body. The base address carries an "/api/" prefix, so the
 * expected paths show that request routes resolve beneath it. The last two tests cover failure: a
 * non-success status and a JSON null body both raise LlmClientException with the status code.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Xunit;

namespace VELVADOR.Llm.Client.Tests;

public sealed class LlmClientTests
{
    /// <summary>Records the request and answers with the given status and JSON body.</summary>
    private sealed class Handler(HttpStatusCode status, string body) : HttpMessageHandler
    {
        /// <summary>
        /// Only the most recent request is kept. The fields are public so a test can read them
        /// after awaiting the call.
        /// </summary>
        public string Method = "", Path = "";
        /// <summary>
        /// Stays a default JsonElement when the request has no content, as for a GET, and
        /// GetProperty on that default would throw.
        /// </summary>
        public JsonElement Sent;

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            Method = request.Method.Method;
            Path = request.RequestUri!.AbsolutePath;
            if (request.Content != null)
                Sent = JsonDocument.Parse(await request.Content.ReadAsStringAsync(ct)).RootElement;
            // The reply is always labelled as JSON whatever the status, so the error test's
            // plain-text body also arrives with a JSON content type.
            return new HttpResponseMessage(status) { Content = new StringContent(body, Encoding.UTF8, "application/json") };
        }
    }

    private static (LlmClient, Handler) Client(string body, HttpStatusCode status = HttpStatusCode.OK)
    {
        var handler = new Handler(status, body);
        // The assertions expect paths such as "/api/v1/models", which shows that the "/api/"
        // prefix of this base is kept.
        return (new LlmClient(new HttpClient(handler) { BaseAddress = new Uri("http://llm.test/api/") }), handler);
    }

    [Fact]
    public async Task GetModels_GetsV1Models()
    {
        var (client, handler) = Client("""{"models":["m1","m2"]}""");
        var resp = await client.GetModelsAsync();
        Assert.Equal(("GET", "/api/v1/models"), (handler.Method, handler.Path));
        Assert.Equal(["m1", "m2"], resp.Models);
    }

    [Fact]
    public async Task Chat_PostsMessagesAndReadsReply()
    {
        var (client, handler) = Client("""{"model":"m","message":{"role":"assistant","content":"hi"}}""");
        var resp = await client.ChatAsync(new ChatRequest("m", [new ChatMessage("user", "hello")]));
        Assert.Equal(("POST", "/api/v1/chat"), (handler.Method, handler.Path));
        Assert.Equal("hello", handler.Sent.GetProperty("messages")[0].GetProperty("content").GetString());
        Assert.Equal(new ChatMessage("assistant", "hi"), resp.Message);
    }

    [Fact]
    public async Task Embed_PostsInputAndReadsVectors()
    {
        var (client, handler) = Client("""{"model":"e","embeddings":[[0.5,1],[2]]}""");
        var resp = await client.EmbedAsync(new EmbedRequest("e", ["a", "b"]));
        Assert.Equal("/api/v1/embed", handler.Path);
        Assert.Equal("b", handler.Sent.GetProperty("input")[1].GetString());
        // JSON numbers are read into floats, and the two vectors have different lengths, so
        // parsing enforces no fixed dimension.
        Assert.Equal([0.5f, 1f], resp.Embeddings[0]);
        Assert.Equal([2f], resp.Embeddings[1]);
    }

    [Fact]
    public async Task VectorUpsert_PostsPointsAndReadsCount()
    {
        var (client, handler) = Client("""{"upserted":1}""");
        var resp = await client.VectorUpsertAsync(new VectorUpsertRequest("docs", [new VectorPoint("p1", [1f, 0f], "text")]));
        Assert.Equal("/api/v1/vectors/upsert", handler.Path);
        var point = handler.Sent.GetProperty("points")[0];
        // The zero second component of the vector is still present in the sent array.
        Assert.Equal(("p1", "text", 0f), (point.GetProperty("id").GetString(), point.GetProperty("text").GetString(), point.GetProperty("vector")[1].GetSingle()));
        Assert.Equal(1, resp.Upserted);
    }

    [Fact]
    public async Task VectorSearch_ReadsArrayOfHits()
    {
        var (client, handler) = Client("""[{"id":"p1","score":0.9,"text":"t"},{"id":"p2","score":0.1,"text":null}]""");
        var hits = await client.VectorSearchAsync(new VectorSearchRequest("docs", [1f], 2));
        Assert.Equal("/api/v1/vectors/search", handler.Path);
        Assert.Equal(("docs", 2), (handler.Sent.GetProperty("collection").GetString(), handler.Sent.GetProperty("topK").GetInt32()));
        // A JSON null text becomes a null Text, and the record equality of the hits compares every
        // field.
        Assert.Equal([new VectorSearchHit("p1", 0.9, "t"), new VectorSearchHit("p2", 0.1, null)], hits);
    }

    [Fact]
    public async Task GenerateImage_UsesWireNamesAndExtraFields()
    {
        // The reply uses the snake_case wire name b64_json, and the value comes back as the same
        // string, not decoded.
        var (client, handler) = Client("""{"created":7,"data":[{"b64_json":"QUJD","url":null}]}""");
        var extra = new Dictionary<string, JsonElement> { ["seed"] = JsonSerializer.SerializeToElement(42) };
        // Entries in Extra are written at the top level of the body beside the named fields, which
        // is why "seed" is read next to output_format.
        var resp = await client.GenerateImageAsync(new ImageGenerateRequest("img", "a cat", OutputFormat: "png") { Extra = extra });
        Assert.Equal("/api/v1/images/generations", handler.Path);
        Assert.Equal("png", handler.Sent.GetProperty("output_format").GetString());
        Assert.Equal(42, handler.Sent.GetProperty("seed").GetInt32());
        Assert.Equal((7L, "QUJD"), (resp.Created, resp.Data[0].B64Json));
    }

    [Fact]
    public async Task Ocr_BytesAreSentAsBase64WithNestedRegion()
    {
        var (client, handler) = Client("""{"text":"HI","lines":[],"width":10,"height":5,"engine":"t","languages":"eng","mode":"m","elapsedMs":3}""");
        var resp = await client.OcrAsync([1, 2, 3], "eng", region: new OcrRegion(1, 2, 3, 4));
        Assert.Equal("/api/v1/ocr", handler.Path);
        // The bytes 1, 2, 3 are sent as base64: 00000001 00000010 00000011 regroups into the 6-bit
        // values 0, 16, 8, 3, which give "AQID".
        Assert.Equal("AQID", handler.Sent.GetProperty("image").GetString());
        // The region is sent as a nested object whose corner fields have lower-case names such as
        // "y2".
        Assert.Equal(4, handler.Sent.GetProperty("region").GetProperty("y2").GetDouble());
        Assert.Equal("HI", resp.Text);
    }

    [Fact]
    public async Task Plate_BytesAreSentAsBase64()
    {
        var (client, handler) = Client("""{"plates":[],"best":null,"width":10,"height":5,"located":0,"elapsedMs":3}""");
        var resp = await client.PlateAsync([1, 2, 3], maxCandidates: 2);
        Assert.Equal("/api/v1/ocr/plate", handler.Path);
        // The named maxCandidates argument appears in the body under the camelCase key.
        Assert.Equal(("AQID", 2), (handler.Sent.GetProperty("image").GetString(), handler.Sent.GetProperty("maxCandidates").GetInt32()));
        Assert.Equal(10, resp.Width);
    }

    [Fact]
    public async Task ErrorStatus_ThrowsWithStatusCodeAndBody()
    {
        var (client, _) = Client("no such collection", HttpStatusCode.NotFound);
        var ex = await Assert.ThrowsAsync<LlmClientException>(() => client.VectorSearchAsync(new VectorSearchRequest("x", [1f])));
        Assert.Equal(404, ex.StatusCode);
        // The exception message includes the response body, so the service's own error text
        // reaches the caller.
        Assert.Contains("no such collection", ex.Message);
    }

    [Fact]
    public async Task NullBody_ThrowsWithSuccessStatus()
    {
        // A literal JSON null parses to no object, and the client treats that as an error even
        // though the status is 200.
        var (client, _) = Client("null");
        var ex = await Assert.ThrowsAsync<LlmClientException>(() => client.GetModelsAsync());
        Assert.Equal(200, ex.StatusCode);
    }
}
