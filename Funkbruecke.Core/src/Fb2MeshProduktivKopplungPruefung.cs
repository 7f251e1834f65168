/*
 * Decides whether a mesh reception result is tied into the send path. Bewerte derives three flags
 * from the reception: order present, queue entry usable, and hop ACK ready. It then branches on
 * the reception decision: forwarding, local delivery, or anything else. Every branch reports the
 * flags unchanged; the branches differ only in what counts as coupled and in their texts.
 */
using System;

namespace Funkbruecke.Core.Kern;

public sealed record Fb2MeshProduktivKopplungBewertung(
    bool IstGekoppelt,
    bool HatWeiterleitungsauftrag,
    bool HatWarteschlangenEintrag,
    bool HatHopBestaetigung,
    string Status,
    string Detail,
    string NaechsteAktion);

public static class Fb2MeshProduktivKopplungPruefung
{
    public static Fb2MeshProduktivKopplungBewertung Bewerte(Fb2MeshEmpfangsBewertung empfang)
    {
        ArgumentNullException.ThrowIfNull(empfang);

        var auftrag = empfang.Auftrag is not null;
        // A queue entry counts only when both its frame text and its target are non-blank.
        var weiterleitung = empfang.WarteschlangenEintrag is not null &&
            !string.IsNullOrWhiteSpace(empfang.WarteschlangenEintrag.RahmenText) &&
            !string.IsNullOrWhiteSpace(empfang.WarteschlangenEintrag.Ziel);
		// This needs both the hop ACK order and its entry, with the type matched in any case. The
		// flag appears in the detail text but never decides IstGekoppelt.
		var hopBestaetigung = empfang.HopBestaetigungsAuftrag is not null &&
			empfang.HopBestaetigungsEintrag is not null &&
			empfang.HopBestaetigungsEintrag.Typ.Equals("FB2-MESH-HOP-ACK", StringComparison.OrdinalIgnoreCase);

        if (empfang.Entscheid == Fb2MeshEmpfangsEntscheid.WeiterleitungBereit)
        {
            // Order plus a usable queue entry is enough. Because gekoppelt implies that the queue
            // entry exists, the null-forgiving access below is only reached when that holds.
            var gekoppelt = auftrag && weiterleitung;
            return new Fb2MeshProduktivKopplungBewertung(
                gekoppelt,
                auftrag,
                weiterleitung,
                hopBestaetigung,
                gekoppelt ? "FB2-Mesh-RX produktiv gekoppelt." : "FB2-Mesh-RX Kopplung unvollständig.",
                gekoppelt
                    ? $"Weiterleitung an {empfang.WarteschlangenEintrag!.Ziel}, Typ {empfang.WarteschlangenEintrag.Typ}, ACK-Pflicht {(empfang.WarteschlangenEintrag.AckErforderlich ? "ja" : "nein")}, Hop-ACK {(hopBestaetigung ? "bereit" : "nicht erforderlich")}."
                    : $"Auftrag {(auftrag ? "vorhanden" : "fehlt")}, Warteschlange {(weiterleitung ? "vorhanden" : "fehlt")}.",
                gekoppelt ? "Weiterleitungs- und Hop-ACK-Auftrag nach Priorität in den Sendekorb übernehmen." : "Mesh-RX nur protokollieren und fehlende Warteschlangenbindung prüfen.");
        }

        if (empfang.Entscheid == Fb2MeshEmpfangsEntscheid.Zugestellt)
        {
            // A return path also needs WeiterleitungsauftragBereit. Without one, the delivery
            // still counts as coupled if the payload kind is exactly "Zustellbestaetigung" or
            // "Fehler". That match is case-sensitive.
            var rueckwegAnkommend = empfang.WeiterleitungsauftragBereit && auftrag && weiterleitung;
            var zustellbestaetigungHopVerarbeitet = rueckwegAnkommend ||
                empfang.Weiterleitung?.NutzlastArt is "Zustellbestaetigung" or "Fehler";
            return new Fb2MeshProduktivKopplungBewertung(
                zustellbestaetigungHopVerarbeitet,
                auftrag,
                weiterleitung,
                hopBestaetigung,
                rueckwegAnkommend ? "FB2-Mesh-Zustellung mit Rückweg gekoppelt." : "FB2-Mesh-Zustellung lokal abgeschlossen.",
                rueckwegAnkommend
                    ? $"Rückweg an {empfang.WarteschlangenEintrag!.Ziel}, Typ {empfang.WarteschlangenEintrag.Typ}, Hop-ACK {(hopBestaetigung ? "bereit" : "nicht erforderlich")}."
                    : empfang.Detail,
                rueckwegAnkommend ? "Nutzdaten lokal zustellen und Rückweg-ACK in den Sendekorb übernehmen." : "Rückmeldung lokal auswerten oder offenen Rückweg später erneut prüfen.");
        }

        // Any other decision is not coupled, and the reception's own detail and next action are
        // passed through.
        return new Fb2MeshProduktivKopplungBewertung(
            false,
            auftrag,
            weiterleitung,
            hopBestaetigung,
            "FB2-Mesh-RX nicht produktiv gekoppelt.",
            empfang.Detail,
            empfang.NaechsteAktion);
    }
}
