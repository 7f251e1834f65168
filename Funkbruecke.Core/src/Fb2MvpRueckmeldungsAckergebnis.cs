/*
 * Three immutable records carry the outcome of evaluating a received acknowledgement, the
 * conditions checked before a manual reply, and the outcome of that reply check. Each record takes
 * all its values through one constructor, exposes them as init-only properties, and returns them
 * through Deconstruct in the same order. Construction, `with` copies and positional deconstruction
 * therefore all share one field order. None of them holds logic or validation. Equality is record
 * value equality over all properties.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
///     Beschreibt das Ergebnis der RX-Auswertung einer Rueckmeldung.
/// </summary>
public sealed record Fb2MvpRueckmeldungRxErgebnis
{
    /// <summary>
    /// The constructor stores every argument unchecked, so null strings, a null Inhalt or a null
    /// Punkte list are kept as given; parameter names match property names, which is why each
    /// assignment needs the this prefix.
    /// </summary>
    public Fb2MvpRueckmeldungRxErgebnis(string Status,
        string Kurzfassung,
        string NaechsteAktion,
        bool RueckmeldungZugeordnet,
        bool AutomatischeAntwortBleibtGesperrt,
        Fb2MvpRueckmeldungArt? RueckmeldungArt,
        Fb2MvpRueckmeldungInhalt Inhalt,
        IReadOnlyList<Fb2MvpBetriebsfreigabePunkt> Punkte)
    {
        // Without this, the left side would name the parameter and the property would keep its
        // default.
        this.Status = Status;
        this.Kurzfassung = Kurzfassung;
        this.NaechsteAktion = NaechsteAktion;
        this.RueckmeldungZugeordnet = RueckmeldungZugeordnet;
        this.AutomatischeAntwortBleibtGesperrt = AutomatischeAntwortBleibtGesperrt;
        this.RueckmeldungArt = RueckmeldungArt;
        this.Inhalt = Inhalt;
        this.Punkte = Punkte;
    }

    public string Status { get; init; }
    public string Kurzfassung { get; init; }
    public string NaechsteAktion { get; init; }
    public bool RueckmeldungZugeordnet { get; init; }
    public bool AutomatischeAntwortBleibtGesperrt { get; init; }
    public Fb2MvpRueckmeldungArt? RueckmeldungArt { get; init; }
    public Fb2MvpRueckmeldungInhalt Inhalt { get; init; }
    /// <summary>
    /// Record equality compares this list with its type's default equality, usually by reference,
    /// so two results holding equal but separate lists are not equal.
    /// </summary>
    public IReadOnlyList<Fb2MvpBetriebsfreigabePunkt> Punkte { get; init; }

    /// <summary>
    /// Gives out the values in constructor parameter order, which `var (...) = ergebnis` and
    /// positional patterns rely on; a new property must be added at the same position in the
    /// constructor and here.
    /// </summary>
    public void Deconstruct(out string Status,
        out string Kurzfassung,
        out string NaechsteAktion,
        out bool RueckmeldungZugeordnet,
        out bool AutomatischeAntwortBleibtGesperrt,
        out Fb2MvpRueckmeldungArt? RueckmeldungArt,
        out Fb2MvpRueckmeldungInhalt Inhalt,
        out IReadOnlyList<Fb2MvpBetriebsfreigabePunkt> Punkte)
    {
        Status = this.Status;
        Kurzfassung = this.Kurzfassung;
        NaechsteAktion = this.NaechsteAktion;
        RueckmeldungZugeordnet = this.RueckmeldungZugeordnet;
        AutomatischeAntwortBleibtGesperrt = this.AutomatischeAntwortBleibtGesperrt;
        RueckmeldungArt = this.RueckmeldungArt;
        Inhalt = this.Inhalt;
        Punkte = this.Punkte;
    }
}

/// <summary>
///     Beschreibt die Voraussetzungen fuer eine bewusste manuelle Antwort.
/// </summary>
public sealed record Fb2MvpManuelleAntwortVoraussetzungen
{
    /// <summary>
    /// Stores each flag as passed with no cross-check between them, so combinations such as
    /// PttAktiv true while SendemotorLaeuft is false can be built and must be judged by the caller.
    /// </summary>
    public Fb2MvpManuelleAntwortVoraussetzungen(Fb2MvpRueckmeldungErgebnis Rueckmeldung,
        bool BedienfreigabeAktiv,
        bool KanalpruefungAktiv,
        bool Fb1HorchfensterAktiv,
        bool PttAktiv,
        bool EchteCatPttFreigegeben,
        bool SendemotorLaeuft,
        bool ProduktiverTxBleibtGesperrt)
    {
        this.Rueckmeldung = Rueckmeldung;
        this.BedienfreigabeAktiv = BedienfreigabeAktiv;
        this.KanalpruefungAktiv = KanalpruefungAktiv;
        this.Fb1HorchfensterAktiv = Fb1HorchfensterAktiv;
        this.PttAktiv = PttAktiv;
        this.EchteCatPttFreigegeben = EchteCatPttFreigegeben;
        this.SendemotorLaeuft = SendemotorLaeuft;
        this.ProduktiverTxBleibtGesperrt = ProduktiverTxBleibtGesperrt;
    }

    /// <summary>
    /// Holds a whole Fb2MvpRueckmeldungErgebnis, so equality of two Voraussetzungen also depends on
    /// that type's Equals.
    /// </summary>
    public Fb2MvpRueckmeldungErgebnis Rueckmeldung { get; init; }
    public bool BedienfreigabeAktiv { get; init; }
    public bool KanalpruefungAktiv { get; init; }
    public bool Fb1HorchfensterAktiv { get; init; }
    public bool PttAktiv { get; init; }
    public bool EchteCatPttFreigegeben { get; init; }
    public bool SendemotorLaeuft { get; init; }
    public bool ProduktiverTxBleibtGesperrt { get; init; }

    /// <summary>
    /// Eight out parameters in constructor order; a positional pattern must list all eight.
    /// </summary>
    public void Deconstruct(out Fb2MvpRueckmeldungErgebnis Rueckmeldung,
        out bool BedienfreigabeAktiv,
        out bool KanalpruefungAktiv,
        out bool Fb1HorchfensterAktiv,
        out bool PttAktiv,
        out bool EchteCatPttFreigegeben,
        out bool SendemotorLaeuft,
        out bool ProduktiverTxBleibtGesperrt)
    {
        Rueckmeldung = this.Rueckmeldung;
        BedienfreigabeAktiv = this.BedienfreigabeAktiv;
        KanalpruefungAktiv = this.KanalpruefungAktiv;
        Fb1HorchfensterAktiv = this.Fb1HorchfensterAktiv;
        PttAktiv = this.PttAktiv;
        EchteCatPttFreigegeben = this.EchteCatPttFreigegeben;
        SendemotorLaeuft = this.SendemotorLaeuft;
        ProduktiverTxBleibtGesperrt = this.ProduktiverTxBleibtGesperrt;
    }
}

/// <summary>
/// Compared with the RX result, it adds the AntwortauftragVorgemerkt and DarfManuellSenden flags, a
/// nullable Sequenznummer and RahmenText, and calls the reply kind AntwortArt.
/// </summary>
public sealed record Fb2MvpManuelleAntwortErgebnis
{
    public Fb2MvpManuelleAntwortErgebnis(string Status,
        string Kurzfassung,
        string NaechsteAktion,
        bool AntwortauftragVorgemerkt,
        bool DarfManuellSenden,
        bool AutomatischeAntwortBleibtGesperrt,
        Fb2MvpRueckmeldungArt? AntwortArt,
        ushort? Sequenznummer,
        string RahmenText,
        IReadOnlyList<Fb2MvpBetriebsfreigabePunkt> Punkte)
    {
        this.Status = Status;
        this.Kurzfassung = Kurzfassung;
        this.NaechsteAktion = NaechsteAktion;
        this.AntwortauftragVorgemerkt = AntwortauftragVorgemerkt;
        this.DarfManuellSenden = DarfManuellSenden;
        this.AutomatischeAntwortBleibtGesperrt = AutomatischeAntwortBleibtGesperrt;
        this.AntwortArt = AntwortArt;
        this.Sequenznummer = Sequenznummer;
        this.RahmenText = RahmenText;
        this.Punkte = Punkte;
    }

    public string Status { get; init; }
    public string Kurzfassung { get; init; }
    public string NaechsteAktion { get; init; }
    public bool AntwortauftragVorgemerkt { get; init; }
    public bool DarfManuellSenden { get; init; }
    public bool AutomatischeAntwortBleibtGesperrt { get; init; }
    public Fb2MvpRueckmeldungArt? AntwortArt { get; init; }
    /// <summary>
    /// Either null or a value from 0 to 65535, the ushort range.
    /// </summary>
    public ushort? Sequenznummer { get; init; }
    public string RahmenText { get; init; }
    public IReadOnlyList<Fb2MvpBetriebsfreigabePunkt> Punkte { get; init; }

    /// <summary>
    /// Ten out parameters in constructor order, ending with RahmenText and Punkte.
    /// </summary>
    public void Deconstruct(out string Status,
        out string Kurzfassung,
        out string NaechsteAktion,
        out bool AntwortauftragVorgemerkt,
        out bool DarfManuellSenden,
        out bool AutomatischeAntwortBleibtGesperrt,
        out Fb2MvpRueckmeldungArt? AntwortArt,
        out ushort? Sequenznummer,
        out string RahmenText,
        out IReadOnlyList<Fb2MvpBetriebsfreigabePunkt> Punkte)
    {
        Status = this.Status;
        Kurzfassung = this.Kurzfassung;
        NaechsteAktion = this.NaechsteAktion;
        AntwortauftragVorgemerkt = this.AntwortauftragVorgemerkt;
        DarfManuellSenden = this.DarfManuellSenden;
        AutomatischeAntwortBleibtGesperrt = this.AutomatischeAntwortBleibtGesperrt;
        AntwortArt = this.AntwortArt;
        Sequenznummer = this.Sequenznummer;
        RahmenText = this.RahmenText;
        Punkte = this.Punkte;
    }
}
