/*
 * Holds one numbered entry as an immutable positional record with five text fields, compared by
 * value.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Funkbruecke.Core.Kern
{
    public sealed record FunkbrueckeBetaFolgebelegFb2MvpAudioeingangErfassungspunkt(
        int Nummer,
        string Bereich,
        string Status,
        string Nachweis,
        string Freigabe,
        string NaechsteAktion);
}
