using System.Security.Cryptography;
using System.Text.Json;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Trennt reinen Spiegelvergleich von tatsächlicher Payload-Umschaltung.
/// Loopback bleibt Fallback/Cross-Check, FEC-Shadow-NDF bleibt Diagnose.
/// </summary>
public sealed record Fb2SchmalbandRxUebergabeAuswahl(Fb2SchmalbandAudioRxNutzdatenPlan AudioRxPlan,
                                                        Fb2SchmalbandLoopbackNutzdatenPlan LoopbackPlan,
                                                        Fb2SchmalbandAudioRxFecNutzdatenDiagnosePlan AudioRxSchattenDiagnose,
                                                        Fb2SchmalbandRxUebergabeKandidat AudioRxKandidat,
                                                        Fb2SchmalbandRxUebergabeKandidat AudioRxSchattenKandidat,
                                                        Fb2SchmalbandRxUebergabeKandidat LoopbackKandidat,
                                                        Fb2SchmalbandRxKandidatenVergleich KandidatenVergleich,
                                                        string AktiverPfad,
                                                        string AuswahlGrund,
                                                        bool UmschaltungFreigegeben,
                                                        bool IstGueltig,
                                                        ushort AuswahlPruefsumme);
