/*
 * Tracks outgoing frames that await an acknowledgement, keyed by a 16-bit sequence number, using
 * times supplied by the caller. A frame is added as waiting. An ACK marks it confirmed. A NACK
 * makes it due at once, and a timeout makes it due once its check time passes.
 * PruefeFaelligeWiederholungen turns due frames into retries or, once the retry limit is used up,
 * into failures, and hands the retries back. After sending a frame or retry, the caller must call
 * MarkiereGesendet to start its next timeout. Entries are immutable records, so every transition
 * replaces the dictionary value.
 */
namespace Funkbruecke.Core.Kern;

public sealed record ArqSendeEintrag(
    ushort Sequenznummer,
    string Ziel,
    string RahmenText,
    DateTimeOffset ErstelltAm,
    DateTimeOffset LetzteAenderung,
    DateTimeOffset NaechstePruefung,
    int Wiederholungen,
    int MaximaleWiederholungen,
    ArqSendeStatus Status,
    string Meldung)
{
    /// <summary>
    /// Confirmed and failed entries are not open, so PruefeFaelligeWiederholungen never picks them
    /// up again.
    /// </summary>
    public bool IstOffen => Status is ArqSendeStatus.Wartet or ArqSendeStatus.Wiederholt or ArqSendeStatus.Nack;
}

public sealed record ArqWiederholung(ArqSendeEintrag Eintrag, string RahmenText);

public sealed class ArqSendefenster
{
    private readonly Dictionary<ushort, ArqSendeEintrag> _eintraege = new();

    public ArqSendefenster(TimeSpan timeout, int maximaleWiederholungen)
    {
        Timeout = timeout;
        MaximaleWiederholungen = maximaleWiederholungen;
    }

    public TimeSpan Timeout { get; set; }
    public int MaximaleWiederholungen { get; set; }
    /// <summary>
    /// Returns a copied array ordered with the most recently changed entry first.
    /// </summary>
    public IReadOnlyList<ArqSendeEintrag> Eintraege => _eintraege.Values
        .OrderByDescending(eintrag => eintrag.LetzteAenderung)
        .ToArray();

    /// <summary>
    /// Adding a sequence number that is already present overwrites the old entry, which resets its
    /// retry count to zero. The retry limit is copied from the property at this moment and clamped
    /// to at least zero. With a limit of zero, the first due check marks the entry failed without
    /// any retry.
    /// </summary>
    public ArqSendeEintrag FuegeHinzu(ushort sequenznummer, string ziel, string rahmenText, DateTimeOffset jetzt)
    {
        var eintrag = new ArqSendeEintrag(
            sequenznummer,
            ziel,
            rahmenText,
            jetzt,
            jetzt,
            jetzt.Add(Timeout),
            0,
            Math.Max(0, MaximaleWiederholungen),
            ArqSendeStatus.Wartet,
            "wartet auf ACK");

        _eintraege[sequenznummer] = eintrag;
        return eintrag;
    }

    /// <summary>
    /// Works in any status, so a late ACK also turns a failed entry into a confirmed one. MaxValue
    /// keeps it from ever being due.
    /// </summary>
    public ArqSendeEintrag? Bestaetige(ushort sequenznummer, DateTimeOffset jetzt)
    {
        if (!_eintraege.TryGetValue(sequenznummer, out var eintrag))
        {
            return null;
        }

        var neu = eintrag with
        {
            Status = ArqSendeStatus.Bestaetigt,
            LetzteAenderung = jetzt,
            NaechstePruefung = DateTimeOffset.MaxValue,
            Meldung = "bestätigt per ACK"
        };

        _eintraege[sequenznummer] = neu;
        return neu;
    }

    /// <summary>
    /// Any status other than confirmed, including failed, becomes Nack and therefore open again.
    /// Setting the check time to now makes it due on the next check.
    /// </summary>
    public ArqSendeEintrag? MarkiereNack(ushort sequenznummer, DateTimeOffset jetzt)
    {
        if (!_eintraege.TryGetValue(sequenznummer, out var eintrag) || eintrag.Status == ArqSendeStatus.Bestaetigt)
        {
            return null;
        }

        var neu = eintrag with
        {
            Status = ArqSendeStatus.Nack,
            LetzteAenderung = jetzt,
            NaechstePruefung = jetzt,
            Meldung = "NACK empfangen, Wiederholung fällig"
        };

        _eintraege[sequenznummer] = neu;
        return neu;
    }

    /// <summary>
    /// Timeout is read here on every send, so changing it affects the next timer of existing
    /// entries. For example, with two retries and a limit of 3 the message reads "Wiederholung 2/3
    /// gesendet".
    /// </summary>
    public ArqSendeEintrag? MarkiereGesendet(ushort sequenznummer, DateTimeOffset jetzt)
    {
        if (!_eintraege.TryGetValue(sequenznummer, out var eintrag) || !eintrag.IstOffen)
        {
            return null;
        }

        var neu = eintrag with
        {
            Status = eintrag.Wiederholungen > 0 ? ArqSendeStatus.Wiederholt : ArqSendeStatus.Wartet,
            LetzteAenderung = jetzt,
            NaechstePruefung = jetzt.Add(Timeout),
            Meldung = eintrag.Wiederholungen > 0
                ? $"Wiederholung {eintrag.Wiederholungen}/{eintrag.MaximaleWiederholungen} gesendet, wartet auf ACK"
                : "gesendet, wartet auf ACK"
        };

        _eintraege[sequenznummer] = neu;
        return neu;
    }

    public IReadOnlyList<ArqWiederholung> PruefeFaelligeWiederholungen(DateTimeOffset jetzt)
    {
        var wiederholungen = new List<ArqWiederholung>();

        // The loop works on a snapshot array so it can replace dictionary values while it runs.
        foreach (var eintrag in _eintraege.Values.Where(eintrag => eintrag.IstOffen && eintrag.NaechstePruefung <= jetzt).ToArray())
        {
            // With a limit of 3, due checks at counts 0, 1 and 2 produce retries 1 to 3. The next
            // due check, at count 3, marks the entry failed.
            if (eintrag.Wiederholungen >= eintrag.MaximaleWiederholungen)
            {
                _eintraege[eintrag.Sequenznummer] = eintrag with
                {
                    Status = ArqSendeStatus.Fehlgeschlagen,
                    LetzteAenderung = jetzt,
                    Meldung = "keine Bestätigung nach maximalen Wiederholungen"
                };
                continue;
            }

            // MaxValue parks the entry until MarkiereGesendet sets a real timeout. If the returned
            // retry is never sent, the entry stays Wiederholt and is never checked again.
            var naechste = eintrag with
            {
                Status = ArqSendeStatus.Wiederholt,
                Wiederholungen = eintrag.Wiederholungen + 1,
                LetzteAenderung = jetzt,
                NaechstePruefung = DateTimeOffset.MaxValue,
                Meldung = $"Wiederholung {eintrag.Wiederholungen + 1}/{eintrag.MaximaleWiederholungen} vorbereitet, wartet auf Sendemotor"
            };

            _eintraege[eintrag.Sequenznummer] = naechste;
            wiederholungen.Add(new ArqWiederholung(naechste, naechste.RahmenText));
        }

        return wiederholungen;
    }
}
