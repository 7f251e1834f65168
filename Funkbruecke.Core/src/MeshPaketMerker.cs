/*
 * Remembers recently seen packet ids so that duplicates can be recognized. Ids are trimmed and
 * compared case-insensitively. Each registration first drops entries older than the hold time and
 * then records the id with its time. When the count exceeds the limit, which is at least 10, the
 * entry with the oldest time is evicted.
 */
namespace Funkbruecke.Core.Kern;

public sealed class MeshPaketMerker
{
    private readonly TimeSpan _haltezeit;
    private readonly int _maximaleEintraege;
    private readonly Dictionary<string, DateTimeOffset> _gesehenePakete = new(StringComparer.OrdinalIgnoreCase);

    public MeshPaketMerker(TimeSpan haltezeit, int maximaleEintraege = 500)
    {
        _haltezeit = haltezeit;
        _maximaleEintraege = Math.Max(10, maximaleEintraege);
    }

    public int Anzahl => _gesehenePakete.Count;

    public bool RegistriereWennNeu(string paketId, DateTimeOffset jetzt)
    {
        if (string.IsNullOrWhiteSpace(paketId))
        {
            // Blank ids cannot be tracked, so they always count as new and are not stored.
            return true;
        }

        Bereinige(jetzt);

        var normalisiert = paketId.Trim();
        if (_gesehenePakete.ContainsKey(normalisiert))
        {
            return false;
        }

        _gesehenePakete[normalisiert] = jetzt;
        if (_gesehenePakete.Count > _maximaleEintraege)
        {
            // This is a full sort of all entries. It removes one entry because each call adds at
            // most one.
            var aeltesterEintrag = _gesehenePakete.OrderBy(eintrag => eintrag.Value).First();
            _gesehenePakete.Remove(aeltesterEintrag.Key);
        }

        return true;
    }

    public void Bereinige(DateTimeOffset jetzt)
    {
        // The comparison is strict, so an entry exactly haltezeit old is kept.
        var abgelaufen = _gesehenePakete
            .Where(eintrag => jetzt - eintrag.Value > _haltezeit)
            .Select(eintrag => eintrag.Key)
            .ToArray();

        foreach (var schluessel in abgelaufen)
        {
            _gesehenePakete.Remove(schluessel);
        }
    }
}
