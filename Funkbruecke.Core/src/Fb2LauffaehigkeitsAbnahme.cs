/*
 * Checks a station's FB2 readiness against seven fixed areas and returns a
 * Fb2LauffaehigkeitsBewertung. The areas are main operation, transmit engine, receive, mode
 * automation, mesh, profile/FB2L and the practice test. Bewerte turns the flags of a
 * Fb2LauffaehigkeitsLage into numbered points, each the AND of its flags. It counts the points
 * that pass and builds the status, detail and next-step texts from the ones that fail. A function
 * matrix built from the supplied productive-mode proofs is attached to the result. The rank helper
 * gives the mode comparison in point 4 its own ordering, separate from the enum order.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Positional record with nine values; record equality compares all of them.
/// </summary>
public sealed record Fb2LinkBakeMeshLink(
    string VonRufzeichen,
    string NachRufzeichen,
    string Quelle,
    int QualitaetProzent,
    int LatenzMs,
    int VerlustProzent,
    int VertrauenProzent,
    int AlterSekunden,
    string Modus);

public static class Fb2LauffaehigkeitsAbnahme
{
    /// <summary>
    /// Passes an empty proof collection, so the function matrix is built without any
    /// productive-mode proofs.
    /// </summary>
    public static Fb2LauffaehigkeitsBewertung Bewerte(Fb2LauffaehigkeitsLage lage)
        => Bewerte(lage, []);

    public static Fb2LauffaehigkeitsBewertung Bewerte(
        Fb2LauffaehigkeitsLage lage,
        IEnumerable<Fb2ModusProduktivNachweis> produktivNachweise)
    {
        // Only the situation is null-checked here; the proof collection goes straight to
        // Fb2FunktionsmatrixPruefung.
        ArgumentNullException.ThrowIfNull(lage);

        // The matrix is built before any point is checked and is returned whatever the outcome of
        // the points.
        var funktionsmatrix = Fb2FunktionsmatrixPruefung.ErzeugeMitNachweisen(produktivNachweise);
        // The array order decides which failing point becomes the next step, so the numbers should
        // stay ascending with the position.
        var punkte = new[]
        {
            Punkt(1, "Hauptbedienung",
                lage.HauptfensterIstChatReduziert
                && lage.NachrichtGehtNurInWarteschlange,
                "Hauptfenster bleibt Chat mit Zielauswahl, Texteingabe und Warteschlange; technische Monitore liegen außerhalb.",
                "Hauptfenster weiter entschlacken und Sendeknopf nur als Einreihen in die Warteschlange führen."),
            Punkt(2, "FB2-Sendemotor",
                lage.SendemotorPrueftFreienKanal
                && lage.SendemotorErzeugtAudio
                && lage.SendemotorFuehrtPtt
                && lage.SendemotorKehrtNachTxZuRxZurueck
                && lage.AckNackTimeoutVerarbeitet,
                "Warteschlange, Kanalprüfung, Audio-TX, PTT, RX-Rückkehr und ACK/NACK/Timeout bilden eine geschlossene TX-Kette.",
                "Sendemotor erst schließen, wenn Kanalwache, Audio, PTT, RX-Rückkehr und Rückmeldung zusammen geprüft sind."),
            Punkt(3, "FB2-Empfang",
                lage.DauerRxAktiv
                && lage.RxRahmenWerdenDekodiert
                && lage.ChatFilterEigeneUndAlleAktiv
                && lage.MonitorZeigtAlleRahmen,
                "Dauer-RX dekodiert FB2-Rahmen; Chat zeigt nur eigene Ziele und ALLE, Monitor zeigt jeden gültigen Rahmen.",
                "Dauer-RX, Decoder, Chatfilter und Monitor gemeinsam koppeln."),
            Punkt(4, "Modusautomatik",
                lage.ModusAutomatikAktiv
                && IstMindestens(lage.MaximalerSchmalbandModus, Fb2UebertragungsModus.AchtFsk)
                && IstMindestens(lage.MaximalerBreitbandModus, Fb2UebertragungsModus.SechzehnMfsk)
                && lage.ModusKorrekturNachFehlernAktiv,
                $"Automatik wählt bis {Fb2ModusName(lage.MaximalerSchmalbandModus)} schmalbandig und bis {Fb2ModusName(lage.MaximalerBreitbandModus)} breitbandig; Fehler führen zur Korrektur.",
                "Modusleiter, Linkbewertung und Herauf-/Herabstufung je Nachbar fertig koppeln."),
            Punkt(5, "Mesh",
                lage.MeshBakenInZweiFsk
                && lage.MeshNachbarnGelernt
                && lage.MeshRouteBisSechsHops
                && lage.MeshWeiterleitungAutomatisch,
                "Mesh nutzt sparsame 2-FSK-Baken, lernt Nachbarn, begrenzt Routen auf sechs Hops und kann automatisch weiterleiten.",
                "Bakenlogik, Nachbarlernen, Routensuche und Ausgangskorb für automatische Weiterleitung schließen."),
            Punkt(6, "Stationsprofil und FB2L",
                lage.ProfilRufzeichenAlsAdresse
                && lage.ProfilLocatorGueltig
                && lage.ProfilInfosInMeshUndFb2l,
                "Rufzeichen wirkt als Adresse; Locator und Stationsprofil werden im Mesh und auf FB2L konsistent genutzt.",
                "Profilpflichtfelder, Locatorprüfung und FB2L-Heartbeat vereinheitlichen."),
            Punkt(7, "Praxis-Abnahme",
                lage.PraxisDirektQsoBereit
                && lage.PraxisMeshMehrhopBereit,
                "Direktes A-B-QSO und Mehrhop-Fall A-D über Relais sind als Praxisprobe vorbereitet.",
                "Erst direktes QSO prüfen, danach Mehrhop-Mesh mit ACK-Rückweg abnehmen.")
        };

        // With all seven points met, erfuellt is 7 and bereit is true. With five met, the status
        // reads "5/7 Punkte erfüllt".
        var erfuellt = punkte.Count(punkt => punkt.Erfuellt);
        var bereit = erfuellt == punkte.Length;
        // This is null exactly when bereit is true, so the last text always matches the ready
        // flag.
        var naechster = punkte.FirstOrDefault(punkt => !punkt.Erfuellt);
        return new Fb2LauffaehigkeitsBewertung(
            bereit,
            erfuellt,
            punkte.Length,
            bereit
                ? "FB2 ist bereit für eine kontrollierte Praxisprobe."
                : $"FB2 ist noch nicht vollständig lauffähig: {erfuellt}/{punkte.Length} Punkte erfüllt.",
            bereit
                ? "Chatbedienung, Sendemotor, RX, Modusautomatik, Mesh, Profil/FB2L und Praxisabnahme passen zusammen."
                : string.Join(" ", punkte.Where(punkt => !punkt.Erfuellt).Select(punkt => $"{punkt.Nummer}. {punkt.Bereich}: {punkt.NaechsteAktion}")),
            naechster is null ? "Kontrollierte Zwei-Stationen-Praxisprobe durchführen." : $"Nächster Schritt: {naechster.Bereich} abschließen.",
            funktionsmatrix,
            punkte);
    }

    /// <summary>
    /// A met point always has its next action replaced by "Keine Aktion nötig.", so the caller's
    /// text only survives for failing points.
    /// </summary>
    private static Fb2LauffaehigkeitsPunkt Punkt(int nummer, string bereich, bool erfuellt, string nachweis, string naechsteAktion)
        => new(nummer, bereich, erfuellt, nachweis, erfuellt ? "Keine Aktion nötig." : naechsteAktion);

    private static bool IstMindestens(Fb2UebertragungsModus ist, Fb2UebertragungsModus soll)
        => Rang(ist) >= Rang(soll);

    /// <summary>
    /// The ranks run from the most robust to the fastest mode, with OfdmRobust between AchtFsk and
    /// SechzehnMfsk. Any value not listed, such as a cast integer, gets rank 0.
    /// </summary>
    private static int Rang(Fb2UebertragungsModus modus) => modus switch
    {
        Fb2UebertragungsModus.ZweiFskRobust => 1,
        Fb2UebertragungsModus.VierFsk => 2,
        Fb2UebertragungsModus.AchtFsk => 3,
        Fb2UebertragungsModus.OfdmRobust => 4,
        Fb2UebertragungsModus.SechzehnMfsk => 5,
        Fb2UebertragungsModus.ZweiunddreissigMfsk => 6,
        Fb2UebertragungsModus.VierundsechzigMfsk => 7,
        Fb2UebertragungsModus.OfdmNormal => 8,
        Fb2UebertragungsModus.OfdmSchnell => 9,
        _ => 0
    };

    /// <summary>
    /// Values without a display text, such as an integer cast to the enum, fall back to ToString.
    /// </summary>
    private static string Fb2ModusName(Fb2UebertragungsModus modus) => modus switch
    {
        Fb2UebertragungsModus.ZweiFskRobust => "2-FSK robust",
        Fb2UebertragungsModus.VierFsk => "4-FSK",
        Fb2UebertragungsModus.AchtFsk => "8-FSK",
        Fb2UebertragungsModus.SechzehnMfsk => "16-MFSK",
        Fb2UebertragungsModus.ZweiunddreissigMfsk => "32-MFSK",
        Fb2UebertragungsModus.VierundsechzigMfsk => "64-MFSK",
        Fb2UebertragungsModus.OfdmRobust => "OFDM robust",
        Fb2UebertragungsModus.OfdmNormal => "OFDM normal",
        Fb2UebertragungsModus.OfdmSchnell => "OFDM schnell",
        _ => modus.ToString()
    };
}
