/*
 * Turns three kinds of live field-run entries from the core layer into report rows made only of
 * strings, with one record per kind. Each record's second constructor reads its source object,
 * pads the number to two digits and turns the boolean flag into a word, so the rows can be shown
 * without further formatting.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Eine Erfassungsfeld-Zeile im Live-Feldlauf-Report als benannter Datensatz.
/// </summary>
public sealed record FeldtestBetaFolgebelegFeldlaufLiveErfassungsfeldZeile(
  string Nummer,
  string Feld,
  string Status,
  string Sollwert,
  string Erfassungsanweisung,
  string Pflichtnachweis,
  string Textbaustein,
  string Kritisch)
{
  /// <summary>
  /// The number format "00" turns 7 into "07" and keeps every digit from 100 up. A true Kritisch
  /// flag shows as "kritisch" and false as "bedienbar".
  /// </summary>
  public FeldtestBetaFolgebelegFeldlaufLiveErfassungsfeldZeile(FunkbrueckeBetaFolgebelegFeldlaufLiveErfassungsfeld feld)
    : this(
      feld.Nummer.ToString("00"),
      feld.Feld,
      feld.Status,
      feld.Sollwert,
      feld.Erfassungsanweisung,
      feld.Pflichtnachweis,
      feld.Textbaustein,
      feld.Kritisch ? "kritisch" : "bedienbar")
  {
  }
}

/// <summary>
/// Eine Rueckfuehrungspunkt-Zeile im Live-Feldlauf-Report als benannter Datensatz.
/// </summary>
public sealed record FeldtestBetaFolgebelegFeldlaufLiveRueckfuehrungspunktZeile(
  string Nummer,
  string ZielFeld,
  string Status,
  string Quelle,
  string Zielwert,
  string Pruefregel,
  string Uebernahmetext,
  string NaechsteAktion,
  string Kritisch)
{
  /// <summary>
  /// The number is formatted as in the field row, but a non-critical point shows as "übernehmbar".
  /// </summary>
  public FeldtestBetaFolgebelegFeldlaufLiveRueckfuehrungspunktZeile(FunkbrueckeBetaFolgebelegFeldlaufLiveRueckfuehrungspunkt punkt)
    : this(
      punkt.Nummer.ToString("00"),
      punkt.ZielFeld,
      punkt.Status,
      punkt.Quelle,
      punkt.Zielwert,
      punkt.Pruefregel,
      punkt.Uebernahmetext,
      punkt.NaechsteAktion,
      punkt.Kritisch ? "kritisch" : "übernehmbar")
  {
  }
}

/// <summary>
/// Eine Uebernahmefeld-Zeile im Live-Feldlauf-Report als benannter Datensatz.
/// </summary>
public sealed record FeldtestBetaFolgebelegFeldlaufLiveUebernahmefeldZeile(
  string Nummer,
  string ZielFeld,
  string Status,
  string BisherigerWert,
  string NeuerWert,
  string Pruefregel,
  string NaechsteAktion,
  string Blockierend)
{
  /// <summary>
  /// The old value gets the prefix "bisher: ", so an empty one still shows as "bisher: ". The
  /// blocking flag maps to "blockierend" or "übernehmbar".
  /// </summary>
  public FeldtestBetaFolgebelegFeldlaufLiveUebernahmefeldZeile(FunkbrueckeBetaFolgebelegFeldlaufLiveUebernahmefeld feld)
    : this(
      feld.Nummer.ToString("00"),
      feld.ZielFeld,
      feld.Status,
      "bisher: " + feld.BisherigerWert,
      feld.NeuerWert,
      feld.Pruefregel,
      feld.NaechsteAktion,
      feld.Blockierend ? "blockierend" : "übernehmbar")
  {
  }
}
