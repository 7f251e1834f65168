/*
 * Drives the operating panel for simple mode. It works out whether sending is allowed, turns the
 * last received packet into a QSO case, tracks the reply path, the station role, the FB2-MVP
 * coupling and the FB2 QSO path, and maps two phase-dependent buttons to actions. The Aktualisiere
 * methods here read view-model state (the send queue, audio and PTT flags, the last received
 * packet, the stored FB2-MVP test fields) and write only status, detail and next-action text. The
 * commands change state first and then call those methods so the text matches the new state.
 * FuehreEinfachFb2QsoAktionAus branches on _einfachFb2QsoBedienphase and always ends by refreshing
 * the QSO state and then the send readiness.
 */
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Audio;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
  /// <summary>
  /// Writes three texts: a check-point line, a status and a next action. It does not start any
  /// transmission; it only reports which conditions still block the queue.
  /// </summary>
  private void AktualisiereEinfachSendefreigabe()
  {
    var jetzt = DateTimeOffset.UtcNow;
    var ziel = ErmittleBedienzielRufzeichen();
    var zielGueltig = IstGueltigesEinfachZiel(ziel, out var zielFehler);
    var broadcast = ziel.Equals(BroadcastRufzeichen, StringComparison.OrdinalIgnoreCase);
    var eigenesZiel = ziel.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase);
    // A route is computed only for a specific foreign target. For the own callsign or the
    // broadcast callsign, route stays null, and the branches for eigenesZiel and broadcast below
    // handle those cases instead of "no route".
    var meshKanten = ErzeugeMeshLinks(jetzt);
    var route = eigenesZiel || broadcast
      ? null
      : MeshRoutenRechner.BerechneRoute(EigenesRufzeichen, ziel, meshKanten, jetzt);
    var modus = AusgewaehlterFb2LaborModus;
    // With no mode selected, modusPasst is false, just as for a mode that is not allowed.
    var modusPasst = modus?.Erlaubt ?? false;
    // The channel counts as observable only when PTT is off, CAT is idle and the send engine is
    // not running.
    var kanalBeobachtungBereit = !PttAktiv && !CatBeschaeftigt && !SendemotorLaeuft;
    var audioAusgewaehlt = AusgewaehlterAudioAusgang is not null;
    var audioIoPfad = ErzeugeFb2AudioIoPfadLage();
    // All five audio path flags must be true; any single false flag blocks the audio I/O check.
    var audioIoPfadBereit = audioIoPfad.AudioEingangGewaehlt
                            && audioIoPfad.AudioAusgangGewaehlt
                            && audioIoPfad.AudioEingangAktiv
                            && audioIoPfad.AudioAusgangBereit
                            && audioIoPfad.DauerRxAktiv;
    // At least one queued job must already be due; jobs that exist but are not yet due do not
    // count.
    var sendeauftragFaellig = Sendewarteschlange.Any(IstSendeauftragFaellig);
    var sendesicher = PruefeSendesicherheit(out var sendesicherheitsfehler);
    // The remaining lock time is rounded up to whole seconds and is at least 1 while the lock
    // lasts. For example, 0.2 s left gives 1, 3.4 s gives 4, and a lock time at or before now
    // gives 0.
    var fb1KanalWartezeit = _fb1KanalGesperrtBis <= jetzt
      ? 0
      : Math.Max(1, (int)Math.Ceiling((_fb1KanalGesperrtBis - jetzt).TotalSeconds));
    var fb2HorchfensterBereit = KanalFreiPruefungAktiv
                                && Fb1HorchfensterAktiv
                                && AudioEingangAktiv
                                && !PttAktiv
                                && fb1KanalWartezeit == 0;
    // The order of the Add calls below matters. The first entry becomes the blocking reason in the
    // status, and the next three appear as follow-up checks.
    var wartung = new List<string>();

    if (!KanalFreiPruefungAktiv)
    {
      wartung.Add("Kanal-frei-Prüfung einschalten");
    }

    if (!Fb1HorchfensterAktiv)
    {
      wartung.Add("FB2-Vor-TX-Horchfenster einschalten");
    }

    if (!AudioEingangAktiv)
    {
      wartung.Add("Audioeingang starten");
    }

    if (fb1KanalWartezeit > 0)
    {
      wartung.Add($"FB2-Kanal noch {fb1KanalWartezeit} s warten");
    }

    // zielFehler is filled by IstGueltigesEinfachZiel when the target is invalid. The else-if
    // chain reports only one target problem: invalid, own station, or a missing route to a
    // non-broadcast target.
    if (!zielGueltig)
    {
      wartung.Add(zielFehler!);
    }
    else if (eigenesZiel)
    {
      wartung.Add("Ziel darf nicht die eigene Station sein");
    }
    else if (!broadcast && route is null)
    {
      wartung.Add($"Route nach {ziel} berechnen oder Nachbarn empfangen");
    }

    if (modus is null)
    {
      wartung.Add("FB2-Modus wählen");
    }
    else if (!modusPasst)
    {
      wartung.Add($"{modus.Definition.Kurzname} passt nicht zum aktuellen Profil");
    }

    if (!audioAusgewaehlt)
    {
      wartung.Add("Audioausgang wählen");
    }

    if (!audioIoPfadBereit)
    {
      wartung.Add("Audio-I/O-Pfad freigeben");
    }

    if (!kanalBeobachtungBereit)
    {
      wartung.Add("PTT/Sendemotor muss frei sein");
    }

    if (!sendeauftragFaellig)
    {
      wartung.Add("Nachricht in die Warteschlange legen");
    }

    // sendesicherheitsfehler comes from PruefeSendesicherheit and is used only when that check
    // fails.
    if (!sendesicher)
    {
      wartung.Add(sendesicherheitsfehler!);
    }

    // The nested conditional names the first failing channel condition, in the same order as the
    // channel entries in wartung, so the check-point line and the status agree.
    var kanal = !KanalFreiPruefungAktiv
      ? "Kanalprüfung aus"
      : !Fb1HorchfensterAktiv
        ? "Horchfenster aus"
        : !AudioEingangAktiv
          ? "RX aus"
          : PttAktiv
            ? "PTT aktiv"
            : fb1KanalWartezeit > 0
              ? $"Kanal wartet {fb1KanalWartezeit} s"
              : fb2HorchfensterBereit ? "Kanal vorbereitet" : "Kanal offen";
    // An invalid target and the own callsign both show the neutral "Ziel prüfen".
    var zielText = zielGueltig && !eigenesZiel
      ? $"Ziel {ziel}"
      : "Ziel prüfen";
    // A broadcast never needs a route. Otherwise the text shows the route's next hop and its
    // confidence percentage, or "offen" when no route was found.
    var routeText = broadcast
      ? "Route Rundruf"
      : route is not null
        ? $"Route {route.NaechsterHop}/{route.SicherheitProzent} %"
        : "Route offen";
    var modusText = modus is null
      ? "Modus offen"
      : modusPasst
        ? $"Modus {modus.Definition.Kurzname}"
        : $"Modus {modus.Definition.Kurzname} gesperrt";
    var pttText = kanalBeobachtungBereit ? "PTT bereit" : "PTT blockiert";
    var auftragText = sendeauftragFaellig ? "Auftrag bereit" : "Auftrag offen";
    // When the audio path is not ready, three of the five flags are spelled out. The two
    // "selected" flags are not shown here.
    var audioText = audioIoPfadBereit
      ? "Audio-I/O bereit"
      : $"Audio-I/O offen: Eingang {(audioIoPfad.AudioEingangAktiv ? "aktiv" : "aus")}, Ausgang {(audioIoPfad.AudioAusgangBereit ? "bereit" : "offen")}, Dauer-RX {(audioIoPfad.DauerRxAktiv ? "aktiv" : "aus")}";
    // The seven parts are joined with middle dots in a fixed order, whether or not sending is
    // allowed.
    EinfachSendefreigabePruefpunkte = $"{kanal} · {zielText} · {routeText} · {modusText} · {audioText} · {pttText} · {auftragText}";

    // An empty list means every condition above passed.
    if (wartung.Count == 0)
    {
      EinfachSendefreigabeStatus = $"Sendefreigabe: bereit für Warteschlange an {ziel}.";
      EinfachSendefreigabeNaechsteAktion = "Die Sendeautomatik startet erst nach der verbindlichen FB1-Horchfensterprüfung direkt vor TX.";
      return;
    }

    EinfachSendefreigabeStatus = $"Sendefreigabe: gesperrt - {wartung[0]}.";
    // Example: with five entries, the first appears as the next action, Skip(1).Take(3) lists
    // entries two to four, and the fifth is not shown.
    EinfachSendefreigabeNaechsteAktion = wartung.Count == 1
      ? $"Nächste Aktion: {wartung[0]}."
      : $"Nächste Aktion: {wartung[0]}. Danach prüfen: {string.Join("; ", wartung.Skip(1).Take(3))}.";
  }

  [RelayCommand]
  private void OeffneEinfachQsoFall()
  {
    // Works only from the last received packet; there is no selection among older packets.
    var paket = _letztesEmpfangenesPaket;

    if (paket is null)
    {
      EinfachQsoFallStatus = "QSO-Fall: kein Empfang vorhanden.";
      EinfachQsoFallDetail = "Es wurde noch kein gültiger FB1-Rahmen übernommen.";
      EinfachQsoFallNaechsteAktion = "RX starten oder Empfang simulieren.";
      return;
    }

    // The sender becomes the mesh target only if it is not the own station and passes the simple
    // target check. Otherwise the previous target is kept.
    if (!paket.Absender.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase)
        && IstGueltigesEinfachZiel(paket.Absender, out _))
    {
      // The sender is stored trimmed and in upper case, while the comparisons above ignore case.
      MeshZielRufzeichen = paket.Absender.Trim().ToUpperInvariant();
    }

    // These refreshes run before the case text is written, so the detail below already shows the
    // updated MeshZielRufzeichen.
    AktualisiereEinfachModusPlanVorschau();
    AktualisiereEinfachSendefreigabe();
    AktualisiereEinfachQsoLage();
    EinfachQsoFallStatus = $"QSO-Fall: {PaketTypText(paket.Typ)} Sequenz {paket.Sequenznummer} geöffnet.";
    EinfachQsoFallDetail = $"Gegenstation {paket.Absender}, Ziel {paket.Empfaenger}; Funkziel ist jetzt {MeshZielRufzeichen}.";
    // ACK and NACK are feedback to evaluate. Answerable packets get an ACK/NACK prompt, and
    // everything else gets a prompt for an optional normal reply.
    EinfachQsoFallNaechsteAktion = paket.Typ is PaketTyp.Ack or PaketTyp.Nack
      ? "Rückmeldung auswerten und nächste Nutznachricht vorbereiten."
      : IstAntwortfaehigesEmpfangspaket(paket, out _)
        ? "ACK oder NACK bewusst vorbereiten."
        : "Bei Bedarf eine normale Antwortnachricht schreiben.";
    FuegeDiagnoseHinzu("Einfachbetrieb", "QSO-Fall", EinfachQsoFallStatus);
  }

  [RelayCommand]
  private void WaehleEinfachStationA()
  {
    // The role is kept as a plain string. AktualisiereEinfachStationsrolle compares it
    // case-insensitively against "Station B".
    EinfachStationsrolle = "Station A";
    AktualisiereEinfachStationsrolle();
    AktualisiereEinfachHauptfluss();
    FuegeDiagnoseHinzu("Einfachbetrieb", "Rolle", EinfachStationsrolleStatus);
  }

  [RelayCommand]
  private void WaehleEinfachStationB()
  {
    EinfachStationsrolle = "Station B";
    AktualisiereEinfachStationsrolle();
    AktualisiereEinfachHauptfluss();
    FuegeDiagnoseHinzu("Einfachbetrieb", "Rolle", EinfachStationsrolleStatus);
  }

  [RelayCommand]
  private void BereiteEinfachFb2MvpTestauftrag()
  {
    // If no payload job is queued yet but SendeText holds text, that text is queued first with
    // SendeNachricht, and the search is repeated.
    var auftrag = FindeEinfachNutzdatenAuftrag();
    if (auftrag is null && !string.IsNullOrWhiteSpace(SendeText))
    {
      SendeNachricht();
      auftrag = FindeEinfachNutzdatenAuftrag();
    }

    // The property pattern covers both cases: no job at all, and a job without a sequence number.
    if (auftrag?.Sequenznummer is not { } sequenznummer)
    {
      EinfachFb2MvpKopplungStatus = "FB2-MVP-Kopplung: kein normaler Auftrag.";
      EinfachFb2MvpKopplungDetail = "Es liegt keine ACK-pflichtige Nutznachricht in der Warteschlange.";
      EinfachFb2MvpKopplungNaechsteAktion = "Nachricht schreiben, Warteschlange vorbereiten, dann erneut koppeln.";
      AktualisiereEinfachFb2QsoPfad();
      return;
    }

    // The job's target and sequence are copied into the two-station test fields before the test
    // job is created and stored. AktualisiereEinfachFb2QsoPfad later compares the stored test job
    // with the queue job by sequence and counterpart.
    Fb2MvpZweiStationenGegenstation = auftrag.Ziel;
    Fb2MvpZweiStationenEinzelschrittSequenznummer = sequenznummer;
    AktualisiereFb2MvpZweiStationenTestvorbereitung();
    _fb2MvpLetzterTestTxAuftrag = ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenEinzelschrittTestauftrag(null);
    // Uses the selected lab mode's display name, or else looks up the catalog entry for
    // ErmittleAusgewaehltenFb2LaborModus.
    var modus = AusgewaehlterFb2LaborModus?.Definition.AnzeigeName
                ?? Fb2ModusKatalog.Hole(ErmittleAusgewaehltenFb2LaborModus()).AnzeigeName;
    var nutzlast = BeschreibeAuftragNutzlast(auftrag);
    EinfachFb2MvpKopplungStatus = $"FB2-MVP-Kopplung: Sequenz {sequenznummer} an {auftrag.Ziel} gekoppelt.";
    EinfachFb2MvpKopplungDetail = $"{auftrag.Typ}, {modus}, {nutzlast}. Testauftrag bleibt beaufsichtigt und sendet nicht automatisch.";
    EinfachFb2MvpKopplungNaechsteAktion = "Testvorbereitung im FB2-MVP-Bereich prüfen, Rollen bestätigen und Einzelschuss nur bewusst starten.";
    AktualisiereEinfachFb2QsoPfad();
    FuegeDiagnoseHinzu("Einfachbetrieb", "FB2-MVP-Kopplung", EinfachFb2MvpKopplungStatus);
  }

  [RelayCommand]
  private void PruefeEinfachFb2QsoPfad()
  {
    AktualisiereEinfachFb2QsoPfad();
    FuegeDiagnoseHinzu("Einfachbetrieb", "FB2-QSO-Pfad", EinfachFb2QsoPfadStatus);
  }

  /// <summary>
  /// Reports whether the last packet is addressed to this station and whether a reply job for it
  /// already exists.
  /// </summary>
  private void AktualisiereEinfachQsoFall()
  {
    var paket = _letztesEmpfangenesPaket;
    if (paket is null)
    {
      EinfachQsoFallStatus = "QSO-Fall: noch kein empfangenes Paket.";
      EinfachQsoFallDetail = "Ein Empfang kann direkt als Gegenstationsfall geöffnet werden.";
      EinfachQsoFallNaechsteAktion = AudioEingangAktiv
        ? "Auf gültigen FB1-/FB2-Rahmen warten."
        : "Audioeingang starten oder Empfang simulieren.";
      return;
    }

    var eigeneStation = IstAnEigeneStation(paket.Empfaenger);
    var antwort = FindeAntwortAuftrag(paket, null);
    EinfachQsoFallStatus = eigeneStation
      ? $"QSO-Fall: Paket von {paket.Absender} für diese Station."
      : $"QSO-Fall: Paket von {paket.Absender} beobachtet.";
    EinfachQsoFallDetail = $"{PaketTypText(paket.Typ)} Sequenz {paket.Sequenznummer}, ACK {(paket.AckErforderlich ? "gefordert" : "nicht gefordert")}, Antwort {antwort?.Typ.ToString() ?? "offen"}.";
    // For packets to this station, the text says an ACK will be prepared only when no reply exists
    // yet and the packet is answerable. Packets for other stations are only observed.
    EinfachQsoFallNaechsteAktion = eigeneStation
      ? antwort is null && IstAntwortfaehigesEmpfangspaket(paket, out _)
        ? "Fall öffnen; ACK wird automatisch vorbereitet."
        : "Fall öffnen, Ziel übernehmen oder nächste Nachricht vorbereiten."
      : "Fall nur beobachten oder Ziel manuell übernehmen.";
  }

  private void AktualisiereEinfachAntwortRueckweg()
  {
    var paket = _letztesEmpfangenesPaket;
    if (paket is null)
    {
      EinfachAntwortRueckwegStatus = "Rückweg: kein Antwortauftrag.";
      EinfachAntwortRueckwegDetail = "ACK/NACK wird erst nach einem passenden Empfang vorbereitet.";
      EinfachAntwortRueckwegNaechsteAktion = "Bei Empfang ACK oder NACK wählen.";
      return;
    }

    // A reply job that already exists for this packet takes priority over the answerability check.
    var antwort = FindeAntwortAuftrag(paket, null);
    if (antwort is null)
    {
      // grund is used in both branches: as the detail when a reply is open, and as the reason when
      // no reply is needed.
      if (IstAntwortfaehigesEmpfangspaket(paket, out var grund))
      {
        EinfachAntwortRueckwegStatus = $"Rückweg: ACK/NACK für Sequenz {paket.Sequenznummer} offen.";
        EinfachAntwortRueckwegDetail = $"Empfang von {paket.Absender}; {grund}.";
        EinfachAntwortRueckwegNaechsteAktion = "ACK bei brauchbarem Inhalt, sonst NACK vorbereiten.";
      }
      else
      {
        EinfachAntwortRueckwegStatus = "Rückweg: keine Antwort nötig.";
        EinfachAntwortRueckwegDetail = grund;
        EinfachAntwortRueckwegNaechsteAktion = "RX weiter beobachten oder neue Nutznachricht vorbereiten.";
      }
      return;
    }

    EinfachAntwortRueckwegStatus = $"Rückweg: {antwort.Typ} für Sequenz {paket.Sequenznummer} bereit.";
    EinfachAntwortRueckwegDetail = $"{antwort.Status}; Ziel {antwort.Ziel}. {EinfachVorTxPruefungStatus}";
    // A reply job that exists but is not due yet leads to a prompt to check the queue instead.
    EinfachAntwortRueckwegNaechsteAktion = IstSendeauftragFaellig(antwort)
      ? "Antwort bleibt in der Warteschlange; die Sendeautomatik prüft Kanal und Horchfenster."
      : "Warteschlange prüfen oder Antwortauftrag neu vorbereiten.";
  }

  /// <summary>
  /// Any role string other than "Station B", ignoring case, is treated as Station A.
  /// </summary>
  private void AktualisiereEinfachStationsrolle()
  {
    if (EinfachStationsrolle.Equals("Station B", StringComparison.OrdinalIgnoreCase))
    {
      EinfachStationsrolleStatus = "Rolle: Station B hört zuerst.";
      EinfachStationsrolleDetail = "Station B lässt RX laufen; passende ACK/NACK-Antworten gehen automatisch in die Warteschlange.";
      return;
    }

    EinfachStationsrolleStatus = "Rolle: Station A sendet zuerst.";
    EinfachStationsrolleDetail = "Station A legt eine Nachricht in die Warteschlange; FunkBrücke sendet automatisch und wartet auf ACK/NACK.";
  }

  private void AktualisiereEinfachFb2MvpKopplung()
  {
    // Without a payload job, the texts only tell apart an empty SendeText and text that is ready
    // to be queued.
    var auftrag = FindeEinfachNutzdatenAuftrag();
    if (auftrag is null)
    {
      EinfachFb2MvpKopplungStatus = string.IsNullOrWhiteSpace(SendeText)
        ? "FB2-MVP-Kopplung: noch kein normaler Auftrag gekoppelt."
        : "FB2-MVP-Kopplung: Sendetext ist koppelbar.";
      EinfachFb2MvpKopplungDetail = string.IsNullOrWhiteSpace(SendeText)
        ? "Ein Chatauftrag kann als beaufsichtigter FB2-MVP-Testauftrag übernommen werden."
        : "Der Text kann zuerst in die Warteschlange gelegt und danach als FB2-MVP-Testauftrag gekoppelt werden.";
      EinfachFb2MvpKopplungNaechsteAktion = "Nachricht vorbereiten und danach Testauftrag koppeln.";
      return;
    }

    // The configured sequence is clamped to 1..65535 before it is compared. For example, 0 becomes
    // 1 and 70000 becomes 65535.
    var sequenzPasst = auftrag.Sequenznummer == (ushort)Math.Clamp(Fb2MvpZweiStationenEinzelschrittSequenznummer, 1, ushort.MaxValue);
    var zielPasst = auftrag.Ziel.Equals(Fb2MvpZweiStationenGegenstation, StringComparison.OrdinalIgnoreCase);
    // "Gekoppelt" requires both the sequence and the counterpart to match. Otherwise the job is
    // only reported as couplable.
    EinfachFb2MvpKopplungStatus = sequenzPasst && zielPasst
      ? $"FB2-MVP-Kopplung: Sequenz {auftrag.Sequenznummer} gekoppelt."
      : $"FB2-MVP-Kopplung: Sequenz {auftrag.Sequenznummer} ist koppelbar.";
    EinfachFb2MvpKopplungDetail = $"{auftrag.Typ} an {auftrag.Ziel}; {auftrag.Inhalt}.";
    EinfachFb2MvpKopplungNaechsteAktion = sequenzPasst && zielPasst
      ? "Testvorbereitung, harte Freigabe und RX-Nachweis im FB2-MVP-Pfad prüfen."
      : "Testauftrag koppeln, damit normaler Auftrag und FB2-MVP-Sequenz zusammenpassen.";
  }

  private void AktualisiereEinfachFb2QsoPfad()
  {
    var auftrag = FindeEinfachNutzdatenAuftrag();
    var testauftrag = _fb2MvpLetzterTestTxAuftrag;
    // Coupling compares the queue job with the stored test job: equal sequence numbers, and a
    // target equal to the counterpart ignoring case.
    var gekoppelt = auftrag is not null
                    && testauftrag is not null
                    && auftrag.Sequenznummer == testauftrag.Sequenznummer
                    && auftrag.Ziel.Equals(testauftrag.Gegenstation, StringComparison.OrdinalIgnoreCase);
    // testauftrag! relies on gekoppelt, because the short-circuiting && has already ruled out
    // null. A send counts only if a timestamp exists and the last sent frame carries the same
    // sequence.
    var testTxGesendet = gekoppelt
                         && _fb2MvpLetzterTestTxGesendetZeitpunkt is not null
                         && _fb2MvpLetzterTestTxRahmen?.Kopf.Sequenznummer == testauftrag!.Sequenznummer;
    var gegenstationsRxZugeordnet = gekoppelt
                                    && _fb2MvpLetzterGegenstationsRxRahmen?.Kopf.Sequenznummer == testauftrag!.Sequenznummer;
    // Any stored ACK/NACK binding counts here once the jobs are coupled; its sequence is not
    // compared.
    var ackNackZugeordnet = gekoppelt && _fb2MvpLetzteAckNackAuftragsbindung is not null;
    // Counts the true check points. Example: a job is present and coupled with a hard release, and
    // nothing else is done, which gives 3 and the text "3/6".
    var erfuellt = new[]
    {
      auftrag is not null,
      gekoppelt,
      _fb2MvpLetzteHarteTestTxFreigabe is not null,
      testTxGesendet,
      gegenstationsRxZugeordnet,
      ackNackZugeordnet
    }.Count(ok => ok);

    // Without a job, the count is not shown, because only the first check point could be false.
    if (auftrag is null)
    {
      EinfachFb2QsoPfadStatus = "FB2-QSO-Pfad: wartet auf normalen Auftrag.";
      EinfachFb2QsoPfadDetail = "Noch keine ACK-pflichtige Nutznachricht in der Warteschlange.";
      EinfachFb2QsoPfadNaechsteAktion = "Nachricht schreiben und Warteschlange vorbereiten.";
      return;
    }

    EinfachFb2QsoPfadStatus = $"FB2-QSO-Pfad: {erfuellt}/6 Prüfpunkte erfüllt.";
    EinfachFb2QsoPfadDetail = $"Auftrag {auftrag.Sequenznummer} an {auftrag.Ziel}; gekoppelt {(gekoppelt ? "ja" : "nein")}, Test-TX {(testTxGesendet ? "gesendet" : "offen")}, Gegenstation-RX {(gegenstationsRxZugeordnet ? "belegt" : "offen")}, ACK/NACK {(ackNackZugeordnet ? "zugeordnet" : "offen")}.";
    EinfachFb2QsoPfadNaechsteAktion = gekoppelt
      ? "Harte Freigabe, Einzelschuss, Gegenstation-RX und ACK/NACK der Reihe nach prüfen."
      : "Normalen Auftrag mit FB2-MVP-Testauftrag koppeln.";
  }

  /// <summary>
  /// Summarises the field-test checklist from the channel and RX state, the queue, the field-proof
  /// suggestion and the FB2 path status.
  /// </summary>
  private void AktualisiereEinfachFb2FeldtestCheckliste()
  {
    var auftrag = FindeEinfachNutzdatenAuftrag();
    // Same channel conditions as in send readiness, but without the FB2 channel wait time.
    var vorTxBereit = KanalFreiPruefungAktiv && Fb1HorchfensterAktiv && AudioEingangAktiv && !PttAktiv;
    var feldnachweisOffen = _fb2DirektFeldnachweisVorschlag is not null;
    var feldnachweiseGespeichert = Fb2Feldnachweise.Count;
    var rolle = EinfachStationsrolle.Equals("Station B", StringComparison.OrdinalIgnoreCase)
      ? "B hört zuerst"
      : "A sendet zuerst";
    EinfachFeldtestChecklisteStatus = vorTxBereit
      ? $"Feldtest: Grundprüfung bereit, Rolle {rolle}."
      : "Feldtest: Grundprüfung noch offen.";
    // Embeds EinfachFb2QsoPfadStatus as it was last written, so it reflects the most recent
    // AktualisiereEinfachFb2QsoPfad call.
    EinfachFeldtestChecklisteDetail = $"Kanal/RX {(vorTxBereit ? "bereit" : "prüfen")}; Warteschlange {(auftrag is null ? "offen" : $"Sequenz {auftrag.Sequenznummer}")}; Feldnachweis {(feldnachweisOffen ? "vorgeschlagen" : $"{feldnachweiseGespeichert} gespeichert")}; FB2-Pfad {EinfachFb2QsoPfadStatus}.";
    // A pending field-proof suggestion takes precedence over the pre-transmission confirmation
    // prompt.
    EinfachFeldtestChecklisteNaechsteAktion = feldnachweisOffen
      ? "Echten Funkversuch und Testleitung bestätigen, dann Feldnachweis speichern."
      : vorTxBereit && auftrag is not null
        ? "Vor Funkversuch Ziel, Frequenz, Leistung, Gegenstation und Abbruchregel laut bestätigen."
        : "Zuerst RX/Kanalprüfung und normalen Auftrag herstellen.";
  }

  [RelayCommand]
  private async Task FuehreEinfachFb2QsoPrimaeraktionAus()
  {
    await FuehreEinfachFb2QsoAktionAus(primaer: true);
  }

  [RelayCommand]
  private async Task FuehreEinfachFb2QsoSekundaeraktionAus()
  {
    await FuehreEinfachFb2QsoAktionAus(primaer: false);
  }

  /// <summary>
  /// Each phase assigns one action to the primary button and one to the secondary button; primaer
  /// chooses between them.
  /// </summary>
  private async Task FuehreEinfachFb2QsoAktionAus(bool primaer)
  {
    switch (_einfachFb2QsoBedienphase)
    {
      case Fb2EinfachQsoBedienphase.NachrichtVorbereiten:
        if (primaer)
        {
          SendeNachricht();
        }
        else
        {
          StarteEinfachFb2Rx();
        }

        break;
      case Fb2EinfachQsoBedienphase.Sendebereit:
        if (primaer)
        {
          // RX and the channel are prepared before the automatic send engine is scheduled. The
          // user never triggers the transmission directly.
          StelleAutomatikEmpfangUndKanalBereit();
          PlaneAutomatischenSendemotor("FB2-QSO sendebereit");
          EinfachFb2QsoEinfachNaechsteAktion = "Sendeautomatik prüft Warteschlange, RX und Kanal; der Nutzer muss nicht separat senden.";
        }
        else
        {
          StarteEinfachFb2Rx();
        }

        break;
      case Fb2EinfachQsoBedienphase.Sendet:
        if (primaer)
        {
          EinfachFb2QsoEinfachNaechsteAktion = "Sendung läuft bereits; PTT-Aus und Rückkehr zum Empfang abwarten.";
        }
        else
        {
          // The secondary button during an active send is the emergency stop, and it is awaited
          // before the state is refreshed.
          await NotAus();
        }

        break;
      case Fb2EinfachQsoBedienphase.WartetAufAntwort:
        if (primaer)
        {
          StarteEinfachFb2Rx();
        }
        else
        {
          BereiteFb2DirektWiederholungVor();
        }

        break;
      case Fb2EinfachQsoBedienphase.NachrichtEmpfangen:
        if (primaer)
        {
          // Prepares an ACK and then schedules the send engine, so the reply leaves through the
          // queue.
          BereiteEinfachAckAntwort();
          PlaneAutomatischenSendemotor("FB2-Antwort vorbereitet");
        }
        else
        {
          StarteEinfachFb2Rx();
        }

        break;
      case Fb2EinfachQsoBedienphase.AntwortBereit:
        if (primaer)
        {
          StelleAutomatikEmpfangUndKanalBereit();
          PlaneAutomatischenSendemotor("FB2-Antwort sendebereit");
          EinfachFb2QsoEinfachNaechsteAktion = "Antwort liegt in der Warteschlange; die Sendeautomatik übernimmt den Rückweg.";
        }
        else
        {
          PruefeFb2DirektFehlerfaelle();
        }

        break;
      case Fb2EinfachQsoBedienphase.Bestaetigt:
        if (primaer)
        {
          ZeigeEinfachFb2Texthinweis("QSO abgeschlossen. Nächste Nachricht im Textfeld schreiben und Zielstation prüfen.");
        }
        else
        {
          StarteEinfachFb2Rx();
        }

        break;
      case Fb2EinfachQsoBedienphase.Wiederholen:
        if (primaer)
        {
          BereiteFb2DirektWiederholungVor();
          PlaneAutomatischenSendemotor("FB2-Wiederholung vorbereitet");
        }
        else
        {
          PruefeFb2DirektFehlerfaelle();
        }

        break;
      case Fb2EinfachQsoBedienphase.Beobachten:
        if (primaer)
        {
          StarteEinfachFb2Rx();
        }
        else
        {
          PruefeFb2DirektFehlerfaelle();
        }

        break;
      case Fb2EinfachQsoBedienphase.Fehler:
        if (primaer)
        {
          PruefeFb2DirektFehlerfaelle();
        }
        else
        {
          // In the error phase, the secondary button prepares a NACK instead of an ACK.
          BereiteEinfachNackAntwort();
        }

        break;
      default:
        // In any unlisted phase, the primary button starts RX only while audio input is off.
        // Otherwise both buttons show the writing hint.
        if (primaer && !AudioEingangAktiv)
        {
          StarteEinfachFb2Rx();
        }
        else
        {
          ZeigeEinfachFb2Texthinweis("Nachricht im Textfeld schreiben, Zielstation prüfen und danach in die Warteschlange legen.");
        }

        break;
    }

    // Refreshes after every branch, QSO state first and then send readiness.
    AktualisiereEinfachQsoLage();
    AktualisiereEinfachSendefreigabe();
  }

  private void StarteEinfachFb2Rx()
  {
    // Starts audio input only if it is off. AudioEingangAktiv is read again afterwards, so the
    // later checks see whether the start worked.
    if (!AudioEingangAktiv)
    {
      StarteStoppeAudioEingang();
    }

    LiveZweiFskRxAktiv = true;
    // Continuous RX is switched only when input is active and continuous RX is still off, so an RX
    // that is already running is left alone.
    if (AudioEingangAktiv && !Fb2DauerRxAktiv)
    {
      SchalteFb2DauerRx();
    }

    EinfachFb2QsoEinfachNaechsteAktion = AudioEingangAktiv
      ? "RX läuft; auf FB2-Rahmen warten oder Nachricht schreiben."
      : "Audioeingang konnte nicht gestartet werden; Audio-Gerät in den Einstellungen prüfen.";
  }

  /// <summary>
  /// Opens the "Einfach" section and writes the same hint into the next action and the main-flow
  /// detail.
  /// </summary>
  private void ZeigeEinfachFb2Texthinweis(string hinweis)
  {
    OeffneBereich("Einfach");
    EinfachFb2QsoEinfachNaechsteAktion = hinweis;
    EinfachHauptflussStatus = "Einfachbetrieb: Text und Zielstation prüfen.";
    EinfachHauptflussDetail = hinweis;
  }
}
