/*
 * Ranks queued send orders and builds a report on them without transmitting anything. Bewerte
 * turns an order's type, the packet priority decoded from its frame text and keywords in its
 * status into a rank clamped to 1..120, a class and a reason text. ErzeugeTrockenlauf scores every
 * order this way and sorts due FB1/FB2 frames first, by rank. Only the first due order is marked
 * as the next sender. Per-row decision, channel-rule and next-action texts all apply the same
 * checks in the same order: frame, due status, TX lock, channel check, free channel, FB1 listen
 * window. Totals and an overall status are then derived from the rows.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Zurueckgestellt is filled as Gesamt minus Sendefaehig, and Status is one of "Offen", "Sperre",
/// "Warnung" or "OK".
/// </summary>
public sealed record SendeauftragTrockenlaufBericht(
    string Status,
    string Kurzfassung,
    string NaechsteAktion,
    int Gesamt,
    int Sendefaehig,
    int Zurueckgestellt,
    IReadOnlyList<SendeauftragTrockenlaufZeile> Zeilen);

public static class SendeauftragPriorisierung
{
    public static SendeauftragPrioritaet Bewerte(
        string typ,
        string rahmenText,
        bool ackErforderlich,
        string status)
    {
        // Empty or whitespace types become "Unbekannt", which BasisRang maps to its default of 80.
        var normalisierterTyp = string.IsNullOrWhiteSpace(typ) ? "Unbekannt" : typ.Trim();
        var basisRang = BasisRang(normalisierterTyp);
        var paketPrioritaet = LesePaketPrioritaet(rahmenText);
        var prioritaetsBonus = PrioritaetsBonus(paketPrioritaet);
        var statusBonus = StatusBonus(status);
        // Lower rank means earlier sending. For example, "FB2-MESH-RETRY" (24) with a Dringend
        // packet (-8) and a status containing "Wiederholung" (-2) gives 14, class "Steuerverkehr".
        // "ACK" (10) with Notfall (-12) and a retry (-2) would be -4 and is clamped to 1.
        var rang = Math.Clamp(basisRang + prioritaetsBonus + statusBonus, 1, 120);
        var klasse = KlasseFuerRang(rang);
        var begruendung = Begruendung(
            normalisierterTyp,
            paketPrioritaet,
            ackErforderlich,
            rang);

        return new SendeauftragPrioritaet(rang, klasse, begruendung);
    }

    public static SendeauftragTrockenlaufBericht ErzeugeTrockenlauf(
        IEnumerable<SendeauftragTrockenlaufEingabe> auftraege,
        bool kanalFrei,
        bool fb1HorchfensterBereit,
        bool sendesperreAktiv = false,
        bool kanalpruefungAktiv = true)
    {
        ArgumentNullException.ThrowIfNull(auftraege);

        // The index is the order's position in the input and is taken before sorting. Due frames
        // come first by rank. Orders that are not due all sort as int.MaxValue, so among them the
        // index alone decides, and they keep their queue order.
        var kandidaten = auftraege
            .Select((auftrag, index) =>
            {
                var priorisierung = Bewerte(
                    auftrag.Typ,
                    auftrag.RahmenText,
                    auftrag.AckErforderlich,
                    auftrag.Status);
                var hatFbRahmen = IstFbRahmen(auftrag.RahmenText);
                // An order is due only if it is an FB1/FB2 frame and its status also contains one
                // of the due keywords.
                var faellig = hatFbRahmen && IstTrockenlaufFaellig(auftrag.Status);
                return new
                {
                    Auftrag = auftrag,
                    Index = index,
                    Prioritaet = priorisierung,
                    HatFbRahmen = hatFbRahmen,
                    Faellig = faellig
                };
            })
            .OrderBy(kandidat => kandidat.Faellig ? 0 : 1)
            .ThenBy(kandidat => kandidat.Faellig ? kandidat.Prioritaet.Rang : int.MaxValue)
            .ThenBy(kandidat => kandidat.Index)
            .ToArray();

        // After sorting, this is the due order with the lowest rank, or null when nothing is due.
        var ersterFreigabeKandidat = kandidaten.FirstOrDefault(kandidat => kandidat.Faellig);

        var zeilen = kandidaten
            .Select((kandidat, reihenfolge) =>
            {
                // Identity is compared rather than equality, because anonymous types compare by
                // value and two identical orders would otherwise both be marked as first.
                var istErsterFreigabeKandidat = ReferenceEquals(kandidat, ersterFreigabeKandidat);
                // The first value is the 1-based position after sorting; the second is the 0-based
                // input index.
                return new SendeauftragTrockenlaufZeile(
                    reihenfolge + 1,
                    kandidat.Index,
                    NormalisiereText(kandidat.Auftrag.Typ, "Unbekannt"),
                    NormalisiereText(kandidat.Auftrag.Ziel, "-"),
                    kandidat.Prioritaet.Klasse,
                    kandidat.Prioritaet.Rang,
                    kandidat.Faellig,
                    ErzeugeTrockenlaufEntscheidung(
                        kandidat.HatFbRahmen,
                        kandidat.Faellig,
                        istErsterFreigabeKandidat,
                        kanalFrei,
                        fb1HorchfensterBereit,
                        sendesperreAktiv,
                        kanalpruefungAktiv),
                    kandidat.Prioritaet.Begruendung,
                    ErzeugeTrockenlaufKanalregel(
                        kandidat.HatFbRahmen,
                        kandidat.Faellig,
                        kanalFrei,
                        fb1HorchfensterBereit,
                        sendesperreAktiv,
                        kanalpruefungAktiv),
                    ErzeugeTrockenlaufNaechsteAktion(
                        kandidat.HatFbRahmen,
                        kandidat.Faellig,
                        istErsterFreigabeKandidat,
                        kanalFrei,
                        fb1HorchfensterBereit,
                        sendesperreAktiv,
                        kanalpruefungAktiv));
            })
            .ToArray();

        var gesamt = zeilen.Length;
        // This counts due FB frames only and ignores TX lock, channel and listen window. So an
        // order counts as sendable even while it is locked.
        var sendefaehig = zeilen.Count(zeile => zeile.Sendefaehig);
        // An active TX lock always blocks. A busy channel or a disabled channel check blocks only
        // when at least one order is due.
        var blockiert = sendesperreAktiv ||
                        (sendefaehig > 0 && (!kanalpruefungAktiv || !kanalFrei));
        // For example, with 3 orders of which 2 are due, a free channel and the check on, but the
        // listen window not ready, the status is "Warnung". An empty queue gives "Offen" before
        // any other check.
        var status = gesamt == 0
            ? "Offen"
            : blockiert
                ? "Sperre"
                : sendefaehig == 0 || !fb1HorchfensterBereit
                    ? "Warnung"
                    : "OK";

        var kurzfassung = gesamt == 0
            ? "Die Sendewarteschlange ist leer; Trockenlauf ohne Aussendung."
            : $"{sendefaehig} von {gesamt} Auftrag/Aufträgen sind als FB1-/FB2-Rahmen fällig; Trockenlauf ohne Aussendung und ohne PTT.";
        // The default branch is reached only for the status "Offen", that is, an empty queue.
        var naechsteAktion = status switch
        {
            "OK" => "Vor echter PTT denselben Auftrag erneut mit Kanalprüfung und FB1-Horchfenster prüfen.",
            "Sperre" => "Sperre oder belegten Kanal beheben und den Trockenlauf erneut starten.",
            "Warnung" => "FB-Rahmen, Status oder Horchfenster prüfen; es wird nichts ausgesendet.",
            _ => "FB1-/FB2-Auftrag in die Warteschlange legen und danach Trockenlauf erneut prüfen."
        };

        // The held-back count covers both orders without an FB frame and FB frames that are not
        // yet due.
        return new SendeauftragTrockenlaufBericht(
            status,
            kurzfassung,
            naechsteAktion,
            gesamt,
            sendefaehig,
            gesamt - sendefaehig,
            zeilen);
    }

    /// <summary>
    /// Type matching is exact after upper-casing, so prefixes do not match: "FB2-MESH-X" falls to
    /// the default 80. Control traffic such as ACK gets low values, and beacons get high ones.
    /// </summary>
    private static int BasisRang(string typ)
    {
        return typ.ToUpperInvariant() switch
        {
            "BETRIEBSSTART" => 44,
            "PROBELAUF" => 45,
            "KENNUNG" => 82,
            "FB2-ACK" => 10,
            "FB2-NACK" => 16,
            "FB2-MESH-RETRY" => 24,
            "FB2-MESH" => 36,
            "FB2-MESH-HOP-ACK" => 11,
            "FB2-MESH-ACK" => 10,
            "FB2-MESH-FEHLER" => 12,
            "FB2-MODUS-PROBE" => 90,
            "FB2-MODUS-ANTWORT" => 88,
            "FB2-MESH-PING" => 92,
            "FB2-MESH-PONG" => 13,
            "FB2L-BAKE" => 95,
            "FB2" => 50,
            "ACK" => 10,
            "NACK" => 16,
            "MESH-RETRY" => 28,
            "MESH" => 38,
            "MESH-RELAY" => 40,
            "MESH-ACK" => 12,
            "MESH-FEHLER" => 14,
            "MESH-BAKE" => 95,
            "ARQ" => 25,
            "FORMULAR" => 35,
            "DATEI-RESUME" => 52,
            "DATEI-NACK" => 18,
            "MESH-DATEI-RESUME" => 30,
            "MESH-DATEI" => 42,
            "MESH-DATEI-NACK" => 18,
            "DATEI" => 58,
            "2-FSK-TEST" => 48,
            "CHAT" => 70,
            _ => 80
        };
    }

    /// <summary>
    /// When decoding fails or yields no packet, the priority is null and contributes no bonus.
    /// </summary>
    private static PaketPrioritaet? LesePaketPrioritaet(string rahmenText)
    {
        return FunkbrueckePaketCodec.VersucheDekodieren(rahmenText, out var paket, out _)
            ? paket?.Prioritaet
            : null;
    }

    /// <summary>
    /// More urgent packets subtract from the rank, so they move ahead. Routine and unknown
    /// priorities leave it unchanged.
    /// </summary>
    private static int PrioritaetsBonus(PaketPrioritaet? prioritaet)
    {
        return prioritaet switch
        {
            PaketPrioritaet.Notfall => -12,
            PaketPrioritaet.Dringend => -8,
            PaketPrioritaet.Wichtig => -4,
            PaketPrioritaet.Routine => 0,
            _ => 0
        };
    }

    /// <summary>
    /// "Wiederholung" is checked first, so a status containing both keywords gets -2, not -3.
    /// </summary>
    private static int StatusBonus(string status)
    {
        if (status.Contains("Wiederholung", StringComparison.OrdinalIgnoreCase))
        {
            return -2;
        }

        return status.Contains("freien Kanal", StringComparison.OrdinalIgnoreCase)
            ? -1
            : 0;
    }

    /// <summary>
    /// Thresholds are upper bounds tested in order. For example, rank 36 is "wichtige Nutzdaten"
    /// and 95 is "Bake".
    /// </summary>
    private static string KlasseFuerRang(int rang)
    {
        return rang switch
        {
            <= 20 => "Steuerverkehr",
            <= 34 => "Wiederholung",
            <= 49 => "wichtige Nutzdaten",
            <= 74 => "Nutzdaten",
            <= 94 => "Routine",
            _ => "Bake"
        };
    }

    /// <summary>
    /// Types without their own entry get the generic reason. The reason text ends with the final,
    /// clamped rank.
    /// </summary>
    private static string Begruendung(
        string typ,
        PaketPrioritaet? prioritaet,
        bool ackErforderlich,
        int rang)
    {
        var grund = typ.ToUpperInvariant() switch
        {
            "ACK" => "ACK bestätigt Empfang sofort",
            "FB2-ACK" => "FB2-ACK bestätigt Empfang sofort",
            "FB2-MESH-ACK" => "FB2-Mesh-ACK bestätigt Ende-zu-Ende-Zustellung sofort",
            "FB2-MESH-HOP-ACK" => "FB2-Mesh-Hop-ACK bestätigt den direkten Hop sofort",
            "MESH-ACK" => "Mesh-ACK hält Ende-zu-Ende-Zustellung kurz",
            "FB2-MESH-FEHLER" => "FB2-Mesh-Fehler meldet unzustellbare Pakete zurück",
            "FB2-MESH-PONG" => "FB2-Mesh-PONG schließt eine Laufzeitmessung ab",
            "FB2-MESH-PING" => "FB2-Mesh-PING misst Laufzeit sparsam nach Nutzdaten",
            "MESH-FEHLER" => "Mesh-Fehler meldet unzustellbare Pakete zurück",
            "NACK" or "FB2-NACK" or "MESH-DATEI-NACK" or "DATEI-NACK" =>
                "NACK fordert gezielte Wiederholung an",
            "ARQ" => "ARQ-Wiederholung vor neuer Routine",
            "FB2" => "FB2-Nutzdaten mit direkter Rückmeldung",
            "FB2-MESH-RETRY" => "FB2-Mesh-Wiederholung vor neuen Nutzdaten",
            "FB2-MESH" => "FB2-Mesh-Nutzdaten mit automatischer Weiterleitung",
            "MESH-RETRY" => "Mesh-Wiederholung vor neuer Routine",
            "MESH-DATEI-RESUME" => "Mesh-Datei-Wiederaufnahme vor neuer Datei",
            "BETRIEBSSTART" => "Startpaket prüft den Betriebsweg",
            "MESH-BAKE" => "sparsame Mesh-Bake nach Nutzverkehr",
            _ => "Nutzdaten nach Paket- und Typpriorität"
        };
        // The ACK hint appears only when no packet priority was decoded. For example, it gives
        // "FB2-ACK bestätigt Empfang sofort; ohne ACK; Rang 10".
        var paketText = prioritaet is null
            ? ackErforderlich ? "ACK-pflichtig" : "ohne ACK"
            : $"{prioritaet}-Paket";

        return $"{grund}; {paketText}; Rang {rang}";
    }

    /// <summary>
    /// The prefix test is case-sensitive, so "fb1|" does not count as an FB frame.
    /// </summary>
    private static bool IstFbRahmen(string rahmenText)
    {
        return rahmenText.StartsWith("FB1|", StringComparison.Ordinal) ||
               rahmenText.StartsWith("FB2|", StringComparison.Ordinal);
    }

    /// <summary>
    /// Any one of the three keywords makes an order due, matched case-insensitively. Two of them
    /// also lower the rank through StatusBonus.
    /// </summary>
    private static bool IstTrockenlaufFaellig(string status)
    {
        return status.Contains("bereit", StringComparison.OrdinalIgnoreCase) ||
               status.Contains("Wiederholung", StringComparison.OrdinalIgnoreCase) ||
               status.Contains("freien Kanal", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The first failing check decides the text, so a TX lock is reported ahead of a busy channel.
    /// ErzeugeTrockenlaufKanalregel and ErzeugeTrockenlaufNaechsteAktion use the same order, so all
    /// three texts in a row describe the same cause.
    /// </summary>
    private static string ErzeugeTrockenlaufEntscheidung(
        bool hatFbRahmen,
        bool faellig,
        bool istErster,
        bool kanalFrei,
        bool fb1HorchfensterBereit,
        bool sendesperreAktiv,
        bool kanalpruefungAktiv)
    {
        if (!hatFbRahmen)
        {
            return "zurückgestellt: kein FB1-/FB2-Rahmen";
        }

        if (!faellig)
        {
            return "zurückgestellt: Status noch nicht fällig";
        }

        if (sendesperreAktiv)
        {
            return "gesperrt: TX-Sperre aktiv";
        }

        if (!kanalpruefungAktiv)
        {
            return "gesperrt: Kanalprüfung aus";
        }

        if (!kanalFrei)
        {
            return "gesperrt: FB1-Kanal belegt";
        }

        if (!fb1HorchfensterBereit)
        {
            return "wartet: FB1-Horchfenster nicht bereit";
        }

        // Every due order reaches this point when all conditions hold, but only the first by rank
        // is told it would send.
        return istErster ? "würde als Nächstes senden" : "sendefähig, wartet auf Rangfolge";
    }

    private static string ErzeugeTrockenlaufKanalregel(
        bool hatFbRahmen,
        bool faellig,
        bool kanalFrei,
        bool fb1HorchfensterBereit,
        bool sendesperreAktiv,
        bool kanalpruefungAktiv)
    {
        if (!hatFbRahmen)
        {
            return "kein FB1-/FB2-Rahmen";
        }

        if (!faellig)
        {
            return "Status zurückgestellt";
        }

        if (sendesperreAktiv)
        {
            return "TX-Sperre, keine PTT";
        }

        if (!kanalpruefungAktiv)
        {
            return "Kanalprüfung muss aktiv sein";
        }

        if (!kanalFrei)
        {
            return "Kanalwächter hält zurück";
        }

        if (!fb1HorchfensterBereit)
        {
            return "FB1-Horchfenster muss vor TX laufen";
        }

        // Even with all conditions met, the rule text asks for channel and listen window to be
        // checked again before a real transmission.
        return "vor TX erneut Kanal und FB1-Horchfenster prüfen";
    }

    private static string ErzeugeTrockenlaufNaechsteAktion(
        bool hatFbRahmen,
        bool faellig,
        bool istErster,
        bool kanalFrei,
        bool fb1HorchfensterBereit,
        bool sendesperreAktiv,
        bool kanalpruefungAktiv)
    {
        if (!hatFbRahmen)
        {
            return "FB1-/FB2-Rahmen vorbereiten; Trockenlauf sendet nicht.";
        }

        if (!faellig)
        {
            return "Status abwarten oder Auftrag bewusst neu vorbereiten; ohne Aussendung.";
        }

        if (sendesperreAktiv)
        {
            return "PTT-Sperre lösen oder laufende PTT beenden; ohne Aussendung.";
        }

        if (!kanalpruefungAktiv)
        {
            return "Kanalprüfung und Horchfenster aktivieren; ohne Aussendung.";
        }

        if (!kanalFrei)
        {
            return "Auf freien Kanal warten und erneut prüfen; ohne Aussendung.";
        }

        if (!fb1HorchfensterBereit)
        {
            return "Audioeingang/Horchfenster starten und erneut prüfen; ohne Aussendung.";
        }

        // Due orders that pass all checks but are not first are told that higher-priority orders
        // go ahead.
        return istErster
            ? "Bei echtem Start zuerst Kanalprüfung und FB1-Horchfenster wiederholen."
            : "In Warteschlange lassen; höhere Priorität geht vor.";
    }

    private static string NormalisiereText(string text, string rueckfall)
    {
        // Empty or whitespace text becomes the given fallback; any other text is trimmed.
        return string.IsNullOrWhiteSpace(text) ? rueckfall : text.Trim();
    }
}
