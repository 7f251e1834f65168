/*
 * Writes FB2 frames to text exchange files and decides whether a frame read back from such a file
 * is accepted. ErzeugeText puts a block of '#' header lines and a blank line before the frame
 * text. VersucheLesen passes the whole file text to the frame codec. PruefeImport then runs a
 * fixed series of rejection checks on the decoded frame and the file path; the first check that
 * matches decides the result.
 */
namespace Funkbruecke.Core.Kern;
/// <summary>
/// Result of PruefeImport: Angenommen is true only for the final acceptance case, and Status holds
/// a short label with Meldung as the longer German explanation.
/// </summary>
public sealed record Fb2AustauschdateiPruefung(
    bool Angenommen,
    string Status,
    string Meldung);

public static class Fb2Austauschdatei
{
    public static string ErzeugeText(
        Fb2Rahmen rahmen,
        string softwareVersion,
        DateTimeOffset erzeugtAm)
    {
        var modus = Fb2ModusKatalog.Hole(rahmen.Kopf.Modus);
        var builder = new System.Text.StringBuilder();
        builder.AppendLine("# FunkBrücke FB2-Austauschdatei");
        builder.AppendLine($"# Software: {softwareVersion}");
        // The time is converted to UTC before formatting, so the header does not depend on the
        // offset passed in.
        builder.AppendLine($"# Erzeugt UTC: {erzeugtAm.UtcDateTime:yyyy-MM-dd HH:mm:ss}");
        builder.AppendLine($"# Richtung: {rahmen.Kopf.Absender} -> {rahmen.Kopf.Empfaenger}");
        builder.AppendLine($"# Art: {rahmen.Kopf.Art}");
        builder.AppendLine($"# Sequenz: {rahmen.Kopf.Sequenznummer}");
        builder.AppendLine($"# Modus: {modus.AnzeigeName}");
        builder.AppendLine($"# Nutzdaten: {rahmen.Kopf.NutzdatenBytes} Byte");
        // X4 gives at least four upper-case hex digits, e.g. 0x1A2B becomes "1A2B" and 0x00FF
        // becomes "00FF".
        builder.AppendLine($"# Kopf-CRC: {rahmen.Kopf.KopfPruefsumme:X4}");
        builder.AppendLine($"# Nutzdaten-CRC: {rahmen.Kopf.NutzdatenPruefsumme:X4}");
        builder.AppendLine();
        builder.AppendLine(rahmen.RahmenText);
        return builder.ToString();
    }

    public static bool VersucheLesen(
        string dateitext,
        out string rahmenText,
        out Fb2Rahmen rahmen,
        out string? fehler)
    {
        // The header block is not parsed here; all of the file text, header included, goes to the
        // codec search.
        return Fb2RahmenCodec.VersucheFindenRahmen(dateitext, out rahmenText, out rahmen, out fehler);
    }

    public static Fb2AustauschdateiPruefung PruefeImport(
        Fb2Rahmen rahmen,
        string eigenesRufzeichen,
        string dateipfad,
        IEnumerable<string> bereitsGeleseneDateien,
        string? letzterEigenerExportPfad)
    {
        // Paths are compared as full paths and case-insensitively, so "./a.txt" and an absolute
        // spelling of the same file count as one entry.
        var eigenerPfad = NormalisierePfad(dateipfad);
        // Checks run in a fixed order and the first match wins, e.g. a file that is both already
        // read and the last own export reports "Bereits gelesen".
        if (bereitsGeleseneDateien.Any(eintrag => NormalisierePfad(eintrag).Equals(eigenerPfad, StringComparison.OrdinalIgnoreCase)))
        {
            return new Fb2AustauschdateiPruefung(
                Angenommen: false,
                Status: "Bereits gelesen",
                Meldung: "Diese Austauschdatei wurde in dieser Programmsitzung bereits übernommen.");
        }

        if (!string.IsNullOrWhiteSpace(letzterEigenerExportPfad)
            && NormalisierePfad(letzterEigenerExportPfad).Equals(eigenerPfad, StringComparison.OrdinalIgnoreCase))
        {
            return new Fb2AustauschdateiPruefung(
                Angenommen: false,
                Status: "Eigene Datei",
                Meldung: "Die zuletzt selbst geschriebene Datei wird nicht wieder eingelesen.");
        }

        // A null or whitespace own callsign normalises to an empty string, and so does an empty
        // sender, so such a frame is rejected here as "Eigener Absender".
        var eigenesRufzeichenNormal = NormalisiereRufzeichen(eigenesRufzeichen);
        if (NormalisiereRufzeichen(rahmen.Kopf.Absender).Equals(eigenesRufzeichenNormal, StringComparison.OrdinalIgnoreCase))
        {
            return new Fb2AustauschdateiPruefung(
                Angenommen: false,
                Status: "Eigener Absender",
                Meldung: "Rahmen der eigenen Station werden beim Dateiaustausch ignoriert.");
        }

        if (!IstAnEigeneStationOderBroadcast(rahmen.Kopf.Empfaenger, eigenesRufzeichenNormal))
        {
            return new Fb2AustauschdateiPruefung(
                Angenommen: false,
                Status: "Falsches Ziel",
                Meldung: $"Die Datei ist an {rahmen.Kopf.Empfaenger} adressiert, nicht an {eigenesRufzeichenNormal}.");
        }

        return new Fb2AustauschdateiPruefung(
            Angenommen: true,
            Status: "Annahme",
            Meldung: $"FB2-Datei von {rahmen.Kopf.Absender} an {rahmen.Kopf.Empfaenger} ist passend.");
    }

    private static bool IstAnEigeneStationOderBroadcast(string empfaenger, string eigenesRufzeichen)
    {
        var ziel = NormalisiereRufzeichen(empfaenger);
        // A frame is accepted when it is addressed to the own callsign or to one of the two
        // broadcast targets ALLE and CQ, ignoring case and surrounding spaces.
        return ziel.Equals(eigenesRufzeichen, StringComparison.OrdinalIgnoreCase)
               || ziel.Equals("ALLE", StringComparison.OrdinalIgnoreCase)
               || ziel.Equals("CQ", StringComparison.OrdinalIgnoreCase);
    }

    private static string NormalisiereRufzeichen(string rufzeichen)
    {
        return string.IsNullOrWhiteSpace(rufzeichen)
            ? string.Empty
            : rufzeichen.Trim().ToUpperInvariant();
    }

    private static string NormalisierePfad(string pfad)
    {
        try
        {
            // Path.GetFullPath throws on malformed paths; the catch falls back to the trimmed raw
            // text, so the comparison still runs instead of failing the import.
            return Path.GetFullPath(pfad);
        }
        catch
        {
            return pfad.Trim();
        }
    }
}
