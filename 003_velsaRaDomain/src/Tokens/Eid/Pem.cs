/*
 * Finds PEM-armored blocks in text and decodes their Base64 bodies into DER bytes. Blocks reads
 * the text line by line and keeps each block from its BEGIN marker line through its END marker
 * line. Der reuses those blocks, drops the marker lines and decodes the rest.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace velsaRa.Domain.Tokens.Eid;

public static class Pem
{
    public static IReadOnlyList<string> Blocks(string text)
    {
        List<string> blocks = new();
        List<string> current = null;
        foreach (string raw in (text ?? string.Empty).Split('\n'))
        {
            string line = raw.TrimEnd('\r');
            // A new BEGIN discards any unfinished block, so an unterminated block followed by
            // another keeps only the later one.
            if (line.StartsWith("-----BEGIN", StringComparison.Ordinal))
            {
                current = new List<string> { line };
            }
            else if (line.StartsWith("-----END", StringComparison.Ordinal))
            {
                // An END with no open block is ignored, and lines outside any block are dropped.
                if (current != null)
                {
                    current.Add(line);
                    blocks.Add(string.Join('\n', current));
                    current = null;
                }
            }
            else
            {
                current?.Add(line);
            }
        }

        return blocks;
    }

    public static IReadOnlyList<byte[]> Der(string text)
    {
        List<byte[]> derData = new();
        foreach (string block in Blocks(text))
        {
            string body = string.Concat(block.Split('\n').Where(line => !line.StartsWith("-----", StringComparison.Ordinal)));
            try
            {
                derData.Add(Convert.FromBase64String(body));
            }
            catch (FormatException)
            {
            }
        }

        return derData;
    }
}
