using System.Globalization;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Linq;

namespace TALRIVO.Persistence;

/// <summary>
/// The columns of one legacy file family, in the order they are written, and the element names
/// the workstation writes.
/// </summary>
public sealed record LegacyExchangeFormat(
    LegacyExchangeFamily Family,
    string Root,
    string Row,
    IReadOnlyList<LegacyExchangeColumn> Columns,
    string Scope);

/// <summary>The rows read from a legacy file, each a map of column name to text.</summary>
public sealed record LegacyExchangeDocument(string Root, IReadOnlyList<IReadOnlyDictionary<string, string>> Rows);

/// <summary>
/// A verified legacy source: its exact compressed bytes, their SHA-256 and the rows read from them.
/// </summary>
public sealed record LegacyExchangeDataset(
    string Path,
    LegacyExchangeFormat Format,
    byte[] CompressedBytes,
    long Bytes,
    string Sha256,
    IReadOnlyList<IReadOnlyDictionary<string, string>> Rows,
    LegacyExchangeDocument Document)
{
    /// <summary>Source fields the family does not define, kept in the rows, in first-seen order.</summary>
    public IReadOnlyList<string> ExtraColumns { get; init; } = [];

    /// <summary>Values of number columns written as NaN or infinity; they stay as written.</summary>
    public int NonFiniteNumbers { get; init; }
}

/// <summary>
/// Reads the historical v1 files: gzip-compressed XML with one element per row under the root and
/// one child element per column. Any root and row element names are accepted; columns the family
/// does not define are kept and listed, and values are kept as written for the reviews to judge.
/// </summary>
public static class LegacyExchangeReader
{
    public const int MaximumRows = 100_000;
    public const int MaximumValueLength = 65_536;
    public const long MaximumCompressedBytes = 64L * 1024 * 1024;

    private static LegacyExchangeColumn Text(string name) => new(name);
    private static LegacyExchangeColumn Number(string name) => new(name, LegacyExchangeValueKind.Number);
    private static LegacyExchangeColumn Integer(string name) => new(name, LegacyExchangeValueKind.Integer);

    /// <summary>
    /// The columns are those the current export writes for each family.
    /// </summary>
    public static LegacyExchangeFormat Format(LegacyExchangeFamily family) => family switch
    {
        LegacyExchangeFamily.Daily => new(family, "Daily", "Row",
            [Text("date"), Text("stock"), Number("ouverture"), Number("cloture"), Number("bas"), Number("haut"), Integer("volume"), Number("perf")],
            "Daily bars: one row per instrument and market date."),
        LegacyExchangeFamily.Contracts => new(family, "Contracts", "Row",
            [Text("stock"), Text("symbol"), Text("type"), Integer("tws_id"), Text("expiry"), Text("multiplier"), Text("exchange"), Text("currency"),
             Text("category"), Text("industry"), Text("activity"), Text("subactivity"), Number("tick"), Text("selected")],
            "Contracts: the instrument universe and its selection."),
        LegacyExchangeFamily.Parameters => new(family, "Parameters", "Row",
            [Text("parameter"), Text("value")],
            "Parameters: workstation settings as name and value pairs."),
        LegacyExchangeFamily.Accounts => new(family, "Accounts", "Row",
            [Text("datetime"), Text("account"), Number("netvalue"), Number("freecash"), Number("buyingpower"), Number("leverage"), Number("realised"), Number("unrealised")],
            "Accounts: daily account values per account."),
        LegacyExchangeFamily.Trades => new(family, "Trades", "Row",
            [Text("id_trade"), Text("type"), Text("symbol"), Text("currency"), Text("order_action"), Number("price_entry"), Number("price_exit"), Integer("quantity"),
             Text("datetime_entry"), Text("datetime_exit"), Integer("timeintrade"), Number("pl_brute"), Number("pl_nette"), Number("commission"), Text("strategy")],
            "Trades: completed trades with entry, exit and result."),
        _ => throw new ArgumentOutOfRangeException(nameof(family))
    };

    private static bool IsNonFinite(string value) =>
        double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)
            ? !double.IsFinite(number)
            : value.Trim().TrimStart('+', '-').Equals("INF", StringComparison.OrdinalIgnoreCase);

    public static async Task<LegacyExchangeDataset> ReadAsync(string path, LegacyExchangeFamily family, CancellationToken token = default)
    {
        var format = Format(family);
        path = System.IO.Path.GetFullPath(path);
        var length = new FileInfo(path).Length;
        if (length is 0 or > MaximumCompressedBytes)
            throw new InvalidDataException("The legacy file is empty or larger than 64 MiB.");
        var bytes = await File.ReadAllBytesAsync(path, token);
        XDocument document;
        await using (var unzip = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
        using (var xml = XmlReader.Create(unzip, new XmlReaderSettings { Async = true, DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            document = await XDocument.LoadAsync(xml, LoadOptions.None, token);
        var root = document.Root ?? throw new InvalidDataException("The legacy file has no root element.");
        var columns = format.Columns.Select(column => column.Name).ToHashSet(StringComparer.Ordinal);
        var numbers = format.Columns.Where(column => column.Kind == LegacyExchangeValueKind.Number).Select(column => column.Name).ToHashSet(StringComparer.Ordinal);
        var extra = new List<string>();
        var nonFinite = 0;
        var rows = new List<IReadOnlyDictionary<string, string>>();
        foreach (var element in root.Elements())
        {
            token.ThrowIfCancellationRequested();
            if (rows.Count == MaximumRows) throw new InvalidDataException("The legacy file holds more than 100,000 rows.");
            var row = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var field in element.Elements())
            {
                if (!columns.Contains(field.Name.LocalName) && !extra.Contains(field.Name.LocalName)) extra.Add(field.Name.LocalName);
                if (numbers.Contains(field.Name.LocalName) && IsNonFinite(field.Value)) nonFinite++;
                if (field.Value.Length > MaximumValueLength) throw new InvalidDataException("A legacy value exceeds 65,536 characters.");
                if (!row.TryAdd(field.Name.LocalName, field.Value))
                    throw new InvalidDataException($"Row {rows.Count + 1} repeats the column {field.Name.LocalName}.");
            }
            rows.Add(row.AsReadOnly());
        }

        return new LegacyExchangeDataset(path, format, bytes, bytes.LongLength, Convert.ToHexString(SHA256.HashData(bytes)),
            rows, new LegacyExchangeDocument(root.Name.LocalName, rows)) { ExtraColumns = extra, NonFiniteNumbers = nonFinite };
    }
}
