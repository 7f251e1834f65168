/*
 * Decides whether the wait for an OK or repeat reply has run out, given the send time, the current
 * time and a timeout. A timeout of zero or less is raised to one second, and a current time before
 * the send time counts as no elapsed time. Remaining seconds are rounded up and elapsed seconds
 * down.
 */
namespace Funkbruecke.Core.Kern;

public static class Fb2DirektQsoTimeoutPruefung
{
    public static Fb2DirektQsoTimeoutBewertung Bewerte(
        DateTimeOffset gesendetAm,
        DateTimeOffset jetzt,
        TimeSpan timeout)
    {
        var sicherTimeout = timeout <= TimeSpan.Zero ? TimeSpan.FromSeconds(1) : timeout;
        var vergangen = jetzt - gesendetAm;
        if (vergangen < TimeSpan.Zero)
        {
            vergangen = TimeSpan.Zero;
        }

        // With a 30 s timeout and 12.4 s elapsed, 17.6 s remain and the text shows "18 s"; elapsed
        // time exactly equal to the timeout already counts as expired.
        if (vergangen < sicherTimeout)
        {
            var restzeit = sicherTimeout - vergangen;
            return new Fb2DirektQsoTimeoutBewertung(
                false,
                restzeit,
                $"FB2-QSO wartet: Timeout in {Math.Ceiling(restzeit.TotalSeconds):0} s.",
                "Empfang weiterlaufen lassen; noch keine Wiederholung vorbereiten.");
        }

        return new Fb2DirektQsoTimeoutBewertung(
            true,
            TimeSpan.Zero,
            "FB2-QSO-Timeout erreicht.",
            $"Seit {Math.Floor(vergangen.TotalSeconds):0} s keine passende OK-/Wiederholen-Antwort.");
    }
}
