/*
 * Converts mode-switch commands to and from a short text form: an action character, one digit that
 * indexes a fixed table of nine transmission modes, and an alphanumeric identifier of up to three
 * characters. Kodiere cleans up the identifier and throws on invalid input. VersucheDekodieren
 * never throws; it returns false with a message instead. The table order defines every number, so
 * reordering entries changes what existing encoded commands mean.
 */
using System.Text.Json.Serialization;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Modusumschaltung als kurzer Sprechfunk-Befehl.
/// Form: Aktion, einstellige Modusnummer, Kennung mit bis zu drei Zeichen.
/// Gültige Aktionen sind !, +, - und ?.
/// </summary>
public sealed record Fb2ModusKurzBefehl(
    char Aktion,
    int ModusNummer,
    string Kennung)
{
    /// <summary>
    /// Looked up on every read, so it throws ArgumentOutOfRangeException if the record holds a
    /// number outside the table.
    /// </summary>
    public Fb2UebertragungsModus Modus => Fb2ModusKurzCodec.ModusAusNummer(ModusNummer);
}

public static class Fb2ModusKurzCodec
{
    /// <summary>
    /// The array index is the mode number; nine entries allow only the digits 0 to 8.
    /// </summary>
    private static readonly Fb2UebertragungsModus[] Modi =
    [
        Fb2UebertragungsModus.ZweiFskRobust,
        Fb2UebertragungsModus.VierFsk,
        Fb2UebertragungsModus.AchtFsk,
        Fb2UebertragungsModus.SechzehnMfsk,
        Fb2UebertragungsModus.ZweiunddreissigMfsk,
        Fb2UebertragungsModus.VierundsechzigMfsk,
        Fb2UebertragungsModus.OfdmRobust,
        Fb2UebertragungsModus.OfdmNormal,
        Fb2UebertragungsModus.OfdmSchnell
    ];

    public static string Kodiere(Fb2ModusKurzBefehl befehl)
    {
        if (!IstAktionGueltig(befehl.Aktion))
            throw new ArgumentException($"Unbekannte Modus-Kurzaktion {befehl.Aktion}.");

        if (befehl.ModusNummer < 0 || befehl.ModusNummer >= Modi.Length)
            throw new ArgumentException($"Modusnummer {befehl.ModusNummer} ist ungültig.");

        // Null counts as empty, and non-alphanumerics are dropped before cutting to three, e.g. "
        // a-b:cd " becomes "abc".
        var kennung = new string((befehl.Kennung ?? string.Empty)
            .Trim()
            .Where(char.IsLetterOrDigit)
            .Take(3)
            .ToArray());

        // Checked after filtering, so an identifier made only of symbols, such as "--", fails
        // here.
        if (string.IsNullOrWhiteSpace(kennung))
            throw new ArgumentException("Der Modus-Kurzbefehl braucht eine Kennung.");

        // One digit always suffices because of the range check above, e.g. ('+', 3, "abc") yields
        // "+3abc".
        return $"{befehl.Aktion}{befehl.ModusNummer}{kennung}";
    }

    public static bool VersucheDekodieren(
        string text,
        out Fb2ModusKurzBefehl? befehl,
        out string fehler)
    {
        befehl = null;
        fehler = "";

        // Three is the minimum: action, digit and at least one identifier character.
        if (string.IsNullOrWhiteSpace(text) || text.Length < 3)
        {
            fehler = "Der Modus-Kurzbefehl ist zu kurz.";
            return false;
        }

        var aktion = text[0];
        if (!IstAktionGueltig(aktion))
        {
            fehler = $"Unbekannte Modus-Kurzaktion {aktion}.";
            return false;
        }

        if (!char.IsDigit(text[1]))
        {
            fehler = "Die Modusnummer fehlt.";
            return false;
        }

        // Non-ASCII decimal digits accepted by char.IsDigit give values far above 8 and are
        // rejected by the next check.
        var nummer = text[1] - '0';
        if (nummer >= Modi.Length)
        {
            fehler = $"Modusnummer {nummer} ist ungültig.";
            return false;
        }

        // Unlike Kodiere, this rejects overlong or symbol-containing identifiers instead of
        // cleaning them, e.g. "!2abcd" fails.
        var kennung = text[2..].Trim();
        if (string.IsNullOrWhiteSpace(kennung)
            || kennung.Length > 3
            || kennung.Any(zeichen => !char.IsLetterOrDigit(zeichen)))
        {
            fehler = "Die Modus-Kurzkennung ist ungültig.";
            return false;
        }

        befehl = new Fb2ModusKurzBefehl(aktion, nummer, kennung);
        return true;
    }

    public static Fb2UebertragungsModus ModusAusNummer(int nummer)
    {
        if (nummer < 0 || nummer >= Modi.Length)
            throw new ArgumentOutOfRangeException(nameof(nummer), "Die Modusnummer ist ungültig.");

        return Modi[nummer];
    }

    public static int NummerAusModus(Fb2UebertragungsModus modus)
    {
        // IndexOf yields -1 for a mode missing from the table.
        var nummer = Array.IndexOf(Modi, modus);
        if (nummer < 0)
            throw new ArgumentException($"Der Modus {modus} hat keine Kurznummer.");

        return nummer;
    }

    private static bool IstAktionGueltig(char aktion)
        => aktion is '!' or '+' or '-' or '?';
}
