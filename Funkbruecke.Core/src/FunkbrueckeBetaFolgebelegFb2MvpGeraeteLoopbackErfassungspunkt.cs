/*
 * Immutable record for one numbered entry with area, status, evidence, release and next-action
 * texts.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaFolgebelegFb2MvpGeraeteLoopbackErfassungspunkt(int Nummer, string Bereich, string Status, string Nachweis, string Freigabe, string NaechsteAktion);
