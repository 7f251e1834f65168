/*
 * Builds an FB2 control frame that answers a received packet with ACK or NACK. The body is UTF-8
 * text of pipe-separated key=value fields: sequence, original sender>receiver, mode short name,
 * header and payload checksums as four hex digits, status and automation. It is encoded with the
 * packet's mode and sequence number.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace Funkbruecke.Core.Kern;

public static class Fb2DirektRueckmeldungRahmen
{
    public static Fb2Rahmen Erzeuge(
        Fb2Rahmen paketRahmen,
        Fb2MvpRueckmeldungArt art,
        string absender,
        string empfaenger,
        string grund,
        bool warteschlangenAutomatik = true)
    {
        ArgumentNullException.ThrowIfNull(paketRahmen);
        // Only a packet frame can be answered; any other kind throws ArgumentException.
        if (paketRahmen.Kopf.Art != Fb2RahmenArt.Paket)
        {
            throw new ArgumentException("Eine FB2-Direkt-Rückmeldung braucht einen Paketrahmen als Bezug.", nameof(paketRahmen));
        }

        var artText = art == Fb2MvpRueckmeldungArt.Ack ? "ACK" : "NACK";
        var modus = Fb2ModusKatalog.Hole(paketRahmen.Kopf.Modus);
        // ACK always carries status "OK", and the reason text is ignored; only NACK derives its
        // status from the reason.
        var status = art == Fb2MvpRueckmeldungArt.Ack ? "OK" : NormalisiereRueckmeldeStatus(grund);
        var automatik = warteschlangenAutomatik ? "WARTESCHLANGE" : "GESPERRT";
        var inhalt =
            $"FB2-MVP-{artText}|SEQ={paketRahmen.Kopf.Sequenznummer}|" +
            $"ORIG={paketRahmen.Kopf.Absender}>{paketRahmen.Kopf.Empfaenger}|" +
            $"MODUS={modus.Kurzname}|KOPFCRC={paketRahmen.Kopf.KopfPruefsumme:X4}|" +
            $"NUTZCRC={paketRahmen.Kopf.NutzdatenPruefsumme:X4}|" +
            $"STATUS={status}|AUTOMATIK={automatik}";
        return Fb2RahmenCodec.Kodiere(
            Fb2RahmenArt.Steuerung,
            paketRahmen.Kopf.Modus,
            paketRahmen.Kopf.Sequenznummer,
            absender,
            empfaenger,
            Encoding.UTF8.GetBytes(inhalt));
    }

    /// <summary>
    /// Upper-cases the text, collapses every run of characters outside A-Z and 0-9 into one
    /// underscore, strips edge underscores and cuts to 28 characters. Example: "kein Empfang!"
    /// gives "KEIN_EMPFANG". Null or fully symbolic input gives "ABGELEHNT".
    /// </summary>
    private static string NormalisiereRueckmeldeStatus(string text)
    {
        var schlicht = Regex.Replace((text ?? string.Empty).Trim().ToUpperInvariant(), "[^A-Z0-9]+", "_")
            .Trim('_');
        if (string.IsNullOrWhiteSpace(schlicht))
        {
            return "ABGELEHNT";
        }

        return schlicht.Length <= 28 ? schlicht : schlicht[..28];
    }
}
