/*
 * Declares one immutable positional record holding three flags, two counts, a package id, text
 * fields and a read-only row list.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern
{
    /// <summary>
    /// Record equality compares Punkte with the list's own Equals, which is reference equality for
    /// an ordinary List.
    /// </summary>
    public sealed record FunkbrueckeBetaFolgebelegFeldlaufNachlaufbeleg(
        string Status,
        bool NachlaufBelegbar,
        bool VersuchGesichert,
        bool PaketIdUebernommen,
        int Pruefpunkte,
        int BlockierendePunkte,
        string PaketId,
        string Nachlauflage,
        string Kurzfassung,
        string NaechsteAktion,
        IReadOnlyList<FunkbrueckeBetaFolgebelegFeldlaufNachlaufbelegPunkt> Punkte);
}
