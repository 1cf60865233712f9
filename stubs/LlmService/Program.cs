// A stand-in for the VELVADOR.Llm service, for running the client here. Chat echoes the user, embeddings
// hash words, vectors live in memory, images are blank PNGs; OCR runs Debian's tesseract program.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using SkiaSharp;
using VELVADOR.Llm.Client;

var collections = new ConcurrentDictionary<string, ConcurrentDictionary<string, VectorPoint>>();
var app = WebApplication.CreateBuilder(args).Build();

// Bad input is thrown as ArgumentException or FormatException and answered 400 with its message.
app.Use(async (context, next) =>
{
    try { await next(); }
    catch (Exception e) when (e is ArgumentException or FormatException)
    {
        context.Response.StatusCode = 400;
        await context.Response.WriteAsync(e.Message);
    }
});

app.MapGet("/v1/models", () => new ModelsResponse(["echo-chat", "hash-embed", "blank-image", "tesseract"]));

app.MapPost("/v1/chat", (ChatRequest req) =>
{
    var user = req.Messages.LastOrDefault(m => m.Role == "user") ?? throw new ArgumentException("no user message");
    return new ChatResponse(req.Model, new ChatMessage("assistant", user.Content));
});

app.MapPost("/v1/embed", (EmbedRequest req) => req.Input is { Count: > 0 }
    ? new EmbedResponse(req.Model, req.Input.Select(Embed).ToList())
    : throw new ArgumentException("input is empty"));

app.MapPost("/v1/vectors/upsert", (VectorUpsertRequest req) =>
{
    var points = collections.GetOrAdd(req.Collection, _ => new());
    foreach (var point in req.Points) points[point.Id] = point;
    return new VectorUpsertResponse(req.Points.Count);
});

app.MapPost("/v1/vectors/search", (VectorSearchRequest req) => collections.TryGetValue(req.Collection, out var points)
    ? Results.Ok(points.Values.Select(p => new VectorSearchHit(p.Id, Cosine(req.Vector, p.Vector), p.Text))
        .OrderByDescending(h => h.Score).Take(req.TopK ?? 5))
    : Results.Text($"no collection '{req.Collection}'", statusCode: 404));

app.MapPost("/v1/images/generations", (ImageGenerateRequest req) =>
{
    var size = Regex.Match(req.Size ?? "1024x1024", @"^([1-9]\d*)x([1-9]\d*)$");
    if (!size.Success) throw new ArgumentException("size must be WIDTHxHEIGHT");
    using var bitmap = new SKBitmap(int.Parse(size.Groups[1].Value), int.Parse(size.Groups[2].Value));
    bitmap.Erase(SKColors.White);
    var png = Convert.ToBase64String(bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
    return new ImageGenerateResponse(DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
        Enumerable.Repeat(new ImageData(png, null), req.N ?? 1).ToList());
});

app.MapPost("/v1/ocr", async (OcrRequest req) =>
{
    var clock = Stopwatch.StartNew();
    using var image = Decode(req.Image);
    var languages = req.Languages ?? "eng";
    var lines = (await Ocr(image, req.Region, languages, req.Psm, req.CharWhitelist))
        .Where(l => l.Confidence >= (req.MinConfidence ?? 0)).ToList();
    return new OcrResponse(string.Join("\n", lines.Select(l => l.Text)), lines, image.Width, image.Height,
        "tesseract", languages, req.Mode ?? "auto", clock.ElapsedMilliseconds);
});

// No plate detector: the region (or the whole image) is the one plate, read once in each of three modes.
app.MapPost("/v1/ocr/plate", async (PlateRequest req) =>
{
    var clock = Stopwatch.StartNew();
    using var image = Decode(req.Image);
    var reads = new List<(string Text, List<OcrLine> Lines)>();
    foreach (var psm in new[] { 6, 7, 8 })
    {
        var lines = await Ocr(image, req.Region, "eng", psm, null);
        var text = Regex.Replace(string.Concat(lines.Select(l => l.Text)).ToUpperInvariant(), "[^A-Z0-9]", "");
        if (text != "") reads.Add((text, lines));
    }
    var plates = reads.GroupBy(r => r.Text).Select(g =>
    {
        var lines = g.First().Lines;
        var plate = Regex.Match(g.Key, @"^(\d{2}[A-Z]{1,2}\d??)(\d{4,5})$");
        var digits = plate.Groups[2].Value;
        return new PlateCandidate(g.Key,
            plate.Success ? $"{plate.Groups[1]}-{(digits.Length == 5 ? digits[..3] + "." + digits[3..] : digits)}" : g.Key,
            plate.Success, g.Count() / 3.0, g.Count(), lines.Count > 1 ? "2-line" : "1-line",
            Union(lines.Select(l => l.Box!)));
    }).OrderByDescending(p => p.Valid).ThenByDescending(p => p.Votes).Take(req.MaxCandidates ?? 5).ToList();
    return new PlateResponse(plates, plates.FirstOrDefault(p => p.Valid), image.Width, image.Height,
        reads.Count > 0 ? 1 : 0, clock.ElapsedMilliseconds);
});

app.Run();

// Lower-cased words hashed (FNV-1a, stable across runs) into 64 dimensions, normalized to length 1.
static float[] Embed(string text)
{
    var vector = new float[64];
    foreach (var word in Regex.Split(text.ToLowerInvariant(), @"\W+").Where(w => w != ""))
    {
        var hash = 2166136261;
        foreach (var c in word) hash = (hash ^ c) * 16777619;
        vector[hash % 64]++;
    }
    var length = MathF.Sqrt(vector.Sum(x => x * x));
    return length == 0 ? vector : vector.Select(x => x / length).ToArray();
}

static double Cosine(float[] a, float[] b)
{
    var length = Math.Sqrt(a.Sum(x => x * x) * b.Sum(x => x * x));
    return length == 0 ? 0 : a.Zip(b, (x, y) => (double)x * y).Sum() / length;
}

static SKBitmap Decode(string base64)
{
    using var codec = SKCodec.Create(new MemoryStream(Convert.FromBase64String(base64)));
    return codec == null ? throw new ArgumentException("image is not an image") : SKBitmap.Decode(codec);
}

// Runs tesseract on the image cropped to the region; words grouped into lines, boxes in the whole image.
static async Task<List<OcrLine>> Ocr(SKBitmap image, OcrRegion? region, string languages, int? psm, string? whitelist)
{
    var crop = new SKRectI(0, 0, image.Width, image.Height);
    if (region != null)
        crop.Intersect(new SKRectI((int)region.X1, (int)region.Y1, (int)Math.Ceiling(region.X2), (int)Math.Ceiling(region.Y2)));
    using var part = new SKBitmap();
    if (crop.IsEmpty || !image.ExtractSubset(part, crop)) throw new ArgumentException("region is outside the image");
    var file = Path.Combine(Path.GetTempPath(), $"ocr-{Guid.NewGuid()}.png");
    await File.WriteAllBytesAsync(file, part.Encode(SKEncodedImageFormat.Png, 100).ToArray());
    var start = new ProcessStartInfo("tesseract", [file, "stdout", "-l", languages])
        { RedirectStandardOutput = true, RedirectStandardError = true };
    if (psm != null) { start.ArgumentList.Add("--psm"); start.ArgumentList.Add($"{psm}"); }
    if (whitelist != null) { start.ArgumentList.Add("-c"); start.ArgumentList.Add($"tessedit_char_whitelist={whitelist}"); }
    start.ArgumentList.Add("tsv");
    using var process = Process.Start(start)!;
    var output = process.StandardOutput.ReadToEndAsync();
    var errors = await process.StandardError.ReadToEndAsync();
    await process.WaitForExitAsync();
    File.Delete(file);
    if (process.ExitCode != 0) throw new ArgumentException($"tesseract failed: {errors.Trim()}");
    // TSV columns: level page block paragraph line word left top width height confidence text; level 5 is a word.
    return (await output).Split('\n').Select(l => l.Split('\t'))
        .Where(c => c.Length == 12 && c[0] == "5" && c[11].Trim() != "")
        .GroupBy(c => (c[2], c[3], c[4]))
        .Select(words =>
        {
            var boxes = words.Select(c => c[6..10].Select(int.Parse).ToArray())
                .Select(b => new OcrBox(crop.Left + b[0], crop.Top + b[1], crop.Left + b[0] + b[2], crop.Top + b[1] + b[3]));
            return new OcrLine(string.Join(' ', words.Select(c => c[11].Trim())),
                words.Average(c => double.Parse(c[10], CultureInfo.InvariantCulture)) / 100, Union(boxes));
        }).ToList();
}

static OcrBox Union(IEnumerable<OcrBox> boxes) => boxes.Aggregate((a, b) => new OcrBox(
    Math.Min(a.Left, b.Left), Math.Min(a.Top, b.Top), Math.Max(a.Right, b.Right), Math.Max(a.Bottom, b.Bottom)));
