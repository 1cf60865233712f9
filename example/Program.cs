// Runs one job of LlmClient per command against the service at LLM_URL (the stand-in by default).
using System.Text.Json;
using VELVADOR.Llm.Client;

const string ChatModel = "echo-chat", EmbedModel = "hash-embed", ImageModel = "blank-image";

// When LLM_URL is unset, the local address is used. With an HttpClient BaseAddress, relative
// request paths resolve after its last slash, so a base that ends in "/" keeps any path prefix in
// the requests.
var baseUrl = Environment.GetEnvironmentVariable("LLM_URL") ?? "http://127.0.0.1:5080/";
var client = new LlmClient(new HttpClient { BaseAddress = new Uri(baseUrl) });
try
{
    // Each list pattern must match the whole argument array. Any other command or argument count
    // reaches the "_" arm. "embed" with no texts still matches and sends an empty input list.
    object? result = args switch
    {
        ["models"] => await client.GetModelsAsync(),
        ["chat", var text] => await client.ChatAsync(new ChatRequest(ChatModel, [new ChatMessage("user", text)])),
        ["embed", .. var texts] => await client.EmbedAsync(new EmbedRequest(EmbedModel, texts)),
        ["upsert", var collection, .. var pairs] => await Upsert(collection, pairs.Select(p => p.Split('=', 2)).ToArray()),
        ["search", var collection, var text, .. var topK] => await client.VectorSearchAsync(new VectorSearchRequest(
            collection, (await Embed([text]))[0], topK is [var k] ? int.Parse(k) : null)),
        ["image", var prompt, .. var rest] => await Image(prompt, rest.ElementAtOrDefault(0), rest.ElementAtOrDefault(1)),
        ["ocr", var file, .. var languages] => await client.OcrAsync(File.ReadAllBytes(file), languages.FirstOrDefault()),
        ["plate", var file] => await client.PlateAsync(File.ReadAllBytes(file)),
        _ => null,
    };
    // Only the "_" arm yields null here, so null means the arguments did not match, not that the
    // service answered with nothing.
    if (result == null)
    {
        Console.Error.WriteLine("usage: models | chat TEXT | embed TEXT... | upsert COLLECTION ID=TEXT... | "
            + "search COLLECTION TEXT [TOPK] | image PROMPT [SIZE] [N] | ocr FILE [LANGUAGES] | plate FILE");
        return 2;
    }
    // The Web defaults write camelCase property names.
    Console.WriteLine(JsonSerializer.Serialize(result, new JsonSerializerOptions(JsonSerializerDefaults.Web) { WriteIndented = true }));
    return 0;
}
catch (LlmClientException e)
{
    // Service errors exit with 1, which keeps them apart from the usage exit code 2.
    Console.Error.WriteLine($"{e.StatusCode}: {e.Message}");
    return 1;
}

// All texts go in one request. Callers pair each returned embedding with its text by index.
async Task<IReadOnlyList<float[]>> Embed(string[] texts) => (await client.EmbedAsync(new EmbedRequest(EmbedModel, texts))).Embeddings;

async Task<VectorUpsertResponse> Upsert(string collection, string[][] pairs)
{
    // p[^1] is the text after '=', or the whole argument when no '=' was given.
    var vectors = await Embed(pairs.Select(p => p[^1]).ToArray());
    return await client.VectorUpsertAsync(new VectorUpsertRequest(
        collection, pairs.Select((p, i) => new VectorPoint(p[0], vectors[i], p[^1])).ToList()));
}

async Task<List<string>> Image(string prompt, string? size, string? n)
{
    // A null count or size is passed on unset, leaving the choice to the service.
    var response = await client.GenerateImageAsync(new ImageGenerateRequest(ImageModel, prompt, n == null ? null : int.Parse(n), size));
    var names = new List<string>();
    foreach (var image in response.Data)
    {
        // Files are numbered from 1 in response order and written to the current directory,
        // replacing any existing file of the same name.
        names.Add($"image-{names.Count + 1}.png");
        File.WriteAllBytes(names[^1], Convert.FromBase64String(image.B64Json!));
    }
    return names;
}
