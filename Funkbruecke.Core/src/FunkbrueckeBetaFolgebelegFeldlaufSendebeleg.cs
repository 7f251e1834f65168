/*
 * Declares three immutable positional records that hold plain data and no logic: a summary record
 * with flags, counts, texts and a read-only list of numbered point entries, plus two point records
 * of identical shape.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaFolgebelegFeldlaufSendebelegPunkt(int Nummer, string Bereich, string Status, string Befund, string Pflicht, string NaechsteAktion);
/// <summary>
/// Nothing here ties Pruefpunkte or BlockierendePunkte to the count of Punkte, so the code that
/// builds this record decides whether they agree.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFeldlaufSendebeleg(string Status, bool SendebelegBereit, bool PaketSendenErlaubt, bool HatPaketRahmen, bool PaketPasstZumFeldlauf, int Pruefpunkte, int BlockierendePunkte, string PaketId, string Sendelage, string Kurzfassung, string NaechsteAktion, IReadOnlyList<FunkbrueckeBetaFolgebelegFeldlaufSendebelegPunkt> Punkte);
/// <summary>
/// This record has the same fields as the first point record but is a distinct type, so record
/// equality never treats instances of the two as equal.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFeldlaufNachlaufbelegPunkt(int Nummer, string Bereich, string Status, string Befund, string Pflicht, string NaechsteAktion);
