namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    [System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string MeshDateiDetailStatus
    {
        get => meshDateiDetailStatus;
        [global::System.Diagnostics.CodeAnalysis.MemberNotNull("meshDateiDetailStatus")]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(meshDateiDetailStatus, value))
            {
                OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.MeshDateiDetailStatus);
                meshDateiDetailStatus = value;
                OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.MeshDateiDetailStatus);
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string MeshDateiDiagnoseStatus
    {
        get => meshDateiDiagnoseStatus;
        [global::System.Diagnostics.CodeAnalysis.MemberNotNull("meshDateiDiagnoseStatus")]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(meshDateiDiagnoseStatus, value))
            {
                OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.MeshDateiDiagnoseStatus);
                meshDateiDiagnoseStatus = value;
                OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.MeshDateiDiagnoseStatus);
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string MeshDateiDiagnoseAktion
    {
        get => meshDateiDiagnoseAktion;
        [global::System.Diagnostics.CodeAnalysis.MemberNotNull("meshDateiDiagnoseAktion")]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(meshDateiDiagnoseAktion, value))
            {
                OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.MeshDateiDiagnoseAktion);
                meshDateiDiagnoseAktion = value;
                OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.MeshDateiDiagnoseAktion);
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string MeshDateiDiagnoseSimulation
    {
        get => meshDateiDiagnoseSimulation;
        [global::System.Diagnostics.CodeAnalysis.MemberNotNull("meshDateiDiagnoseSimulation")]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(meshDateiDiagnoseSimulation, value))
            {
                OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.MeshDateiDiagnoseSimulation);
                meshDateiDiagnoseSimulation = value;
                OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.MeshDateiDiagnoseSimulation);
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string MeshDateiVerbundStatus
    {
        get => meshDateiVerbundStatus;
        [global::System.Diagnostics.CodeAnalysis.MemberNotNull("meshDateiVerbundStatus")]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(meshDateiVerbundStatus, value))
            {
                OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.MeshDateiVerbundStatus);
                meshDateiVerbundStatus = value;
                OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.MeshDateiVerbundStatus);
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string MeshDateiWiederanlaufStatus
    {
        get => meshDateiWiederanlaufStatus;
        [global::System.Diagnostics.CodeAnalysis.MemberNotNull("meshDateiWiederanlaufStatus")]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(meshDateiWiederanlaufStatus, value))
            {
                OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.MeshDateiWiederanlaufStatus);
                meshDateiWiederanlaufStatus = value;
                OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.MeshDateiWiederanlaufStatus);
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public MeshDateiDetailZeile AusgewaehlteMeshDateiDetailZeile
    {
        get => ausgewaehlteMeshDateiDetailZeile;
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<MeshDateiDetailZeile>.Default.Equals(ausgewaehlteMeshDateiDetailZeile, value))
            {
                OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.AusgewaehlteMeshDateiDetailZeile);
                ausgewaehlteMeshDateiDetailZeile = value;
                OnAusgewaehlteMeshDateiDetailZeileChanged(value);
                OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.AusgewaehlteMeshDateiDetailZeile);
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string LetzteEmpfangeneDatei
    {
        get => letzteEmpfangeneDatei;
        [global::System.Diagnostics.CodeAnalysis.MemberNotNull("letzteEmpfangeneDatei")]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(letzteEmpfangeneDatei, value))
            {
                OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.LetzteEmpfangeneDatei);
                letzteEmpfangeneDatei = value;
                OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.LetzteEmpfangeneDatei);
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string FehlendeDateiChunks
    {
        get => fehlendeDateiChunks;
        [global::System.Diagnostics.CodeAnalysis.MemberNotNull("fehlendeDateiChunks")]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(fehlendeDateiChunks, value))
            {
                OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.FehlendeDateiChunks);
                fehlendeDateiChunks = value;
                OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.FehlendeDateiChunks);
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string MeshZielRufzeichen
    {
        get => meshZielRufzeichen;
        [global::System.Diagnostics.CodeAnalysis.MemberNotNull("meshZielRufzeichen")]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(meshZielRufzeichen, value))
            {
                OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.MeshZielRufzeichen);
                meshZielRufzeichen = value;
                OnMeshZielRufzeichenChanged(value);
                OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.MeshZielRufzeichen);
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string MeshStatus
    {
        get => meshStatus;
        [global::System.Diagnostics.CodeAnalysis.MemberNotNull("meshStatus")]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(meshStatus, value))
            {
                OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.MeshStatus);
                meshStatus = value;
                OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.MeshStatus);
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string MeshKartenStatus
    {
        get => meshKartenStatus;
        [global::System.Diagnostics.CodeAnalysis.MemberNotNull("meshKartenStatus")]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(meshKartenStatus, value))
            {
                OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.MeshKartenStatus);
                meshKartenStatus = value;
                OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.MeshKartenStatus);
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string Fb2lWebStatus
    {
        get => fb2lWebStatus;
        [global::System.Diagnostics.CodeAnalysis.MemberNotNull("fb2lWebStatus")]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(fb2lWebStatus, value))
            {
                OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.Fb2lWebStatus);
                fb2lWebStatus = value;
                OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.Fb2lWebStatus);
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string MeshKartenDateiPfad
    {
        get => meshKartenDateiPfad;
        [global::System.Diagnostics.CodeAnalysis.MemberNotNull("meshKartenDateiPfad")]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(meshKartenDateiPfad, value))
            {
                OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.MeshKartenDateiPfad);
                meshKartenDateiPfad = value;
                OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.MeshKartenDateiPfad);
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string MeshMehrstationsDiagnoseStatus
    {
        get => meshMehrstationsDiagnoseStatus;
        [global::System.Diagnostics.CodeAnalysis.MemberNotNull("meshMehrstationsDiagnoseStatus")]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(meshMehrstationsDiagnoseStatus, value))
            {
                OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.MeshMehrstationsDiagnoseStatus);
                meshMehrstationsDiagnoseStatus = value;
                OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.MeshMehrstationsDiagnoseStatus);
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string FeldtestGrenzenStatus
    {
        get => feldtestGrenzenStatus;
        [global::System.Diagnostics.CodeAnalysis.MemberNotNull("feldtestGrenzenStatus")]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(feldtestGrenzenStatus, value))
            {
                OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.FeldtestGrenzenStatus);
                feldtestGrenzenStatus = value;
                OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.FeldtestGrenzenStatus);
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string FeldtestKurzstartStatus
    {
        get => feldtestKurzstartStatus;
        [global::System.Diagnostics.CodeAnalysis.MemberNotNull("feldtestKurzstartStatus")]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(feldtestKurzstartStatus, value))
            {
                OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.FeldtestKurzstartStatus);
                feldtestKurzstartStatus = value;
                OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.FeldtestKurzstartStatus);
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string FeldtestKurzstartSicherheitsregel
    {
        get => feldtestKurzstartSicherheitsregel;
        [global::System.Diagnostics.CodeAnalysis.MemberNotNull("feldtestKurzstartSicherheitsregel")]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(feldtestKurzstartSicherheitsregel, value))
            {
                OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.FeldtestKurzstartSicherheitsregel);
                feldtestKurzstartSicherheitsregel = value;
                OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.FeldtestKurzstartSicherheitsregel);
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string FeldtestDiagnoseStatus
    {
        get => feldtestDiagnoseStatus;
        [global::System.Diagnostics.CodeAnalysis.MemberNotNull("feldtestDiagnoseStatus")]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(feldtestDiagnoseStatus, value))
            {
                OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.FeldtestDiagnoseStatus);
                feldtestDiagnoseStatus = value;
                OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.FeldtestDiagnoseStatus);
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string MeshAktuelleRoute
    {
        get => meshAktuelleRoute;
        [global::System.Diagnostics.CodeAnalysis.MemberNotNull("meshAktuelleRoute")]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(meshAktuelleRoute, value))
            {
                OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.MeshAktuelleRoute);
                meshAktuelleRoute = value;
                OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.MeshAktuelleRoute);
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string Fb2PlanStatus
    {
        get => fb2PlanStatus;
        [global::System.Diagnostics.CodeAnalysis.MemberNotNull("fb2PlanStatus")]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(fb2PlanStatus, value))
            {
                OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.Fb2PlanStatus);
                fb2PlanStatus = value;
                OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.Fb2PlanStatus);
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string Fb2BetriebsprofilStatus
    {
        get => fb2BetriebsprofilStatus;
        [global::System.Diagnostics.CodeAnalysis.MemberNotNull("fb2BetriebsprofilStatus")]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(fb2BetriebsprofilStatus, value))
            {
                OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.Fb2BetriebsprofilStatus);
                fb2BetriebsprofilStatus = value;
                OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.Fb2BetriebsprofilStatus);
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string Fb2SchmalbandStatus
    {
        get => fb2SchmalbandStatus;
        [global::System.Diagnostics.CodeAnalysis.MemberNotNull("fb2SchmalbandStatus")]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(fb2SchmalbandStatus, value))
            {
                OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.Fb2SchmalbandStatus);
                fb2SchmalbandStatus = value;
                OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.Fb2SchmalbandStatus);
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string Fb2SchmalbandRahmenStatus
    {
        get => fb2SchmalbandRahmenStatus;
        [global::System.Diagnostics.CodeAnalysis.MemberNotNull("fb2SchmalbandRahmenStatus")]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(fb2SchmalbandRahmenStatus, value))
            {
                OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.Fb2SchmalbandRahmenStatus);
                fb2SchmalbandRahmenStatus = value;
                OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.Fb2SchmalbandRahmenStatus);
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string Fb2SchmalbandAirtimeStatus
    {
        get => fb2SchmalbandAirtimeStatus;
        [global::System.Diagnostics.CodeAnalysis.MemberNotNull("fb2SchmalbandAirtimeStatus")]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(fb2SchmalbandAirtimeStatus, value))
            {
                OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.Fb2SchmalbandAirtimeStatus);
                fb2SchmalbandAirtimeStatus = value;
                OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.Fb2SchmalbandAirtimeStatus);
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string Fb2SchmalbandBlockStatus
    {
        get => fb2SchmalbandBlockStatus;
        [global::System.Diagnostics.CodeAnalysis.MemberNotNull("fb2SchmalbandBlockStatus")]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(fb2SchmalbandBlockStatus, value))
            {
                OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.Fb2SchmalbandBlockStatus);
                fb2SchmalbandBlockStatus = value;
                OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.Fb2SchmalbandBlockStatus);
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string Fb2SchmalbandFecStatus
    {
        get => fb2SchmalbandFecStatus;
        [global::System.Diagnostics.CodeAnalysis.MemberNotNull("fb2SchmalbandFecStatus")]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(fb2SchmalbandFecStatus, value))
            {
                OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.Fb2SchmalbandFecStatus);
                fb2SchmalbandFecStatus = value;
                OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.Fb2SchmalbandFecStatus);
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string Fb2SchmalbandSymbolStatus
    {
        get => fb2SchmalbandSymbolStatus;
        [global::System.Diagnostics.CodeAnalysis.MemberNotNull("fb2SchmalbandSymbolStatus")]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(fb2SchmalbandSymbolStatus, value))
            {
                OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.Fb2SchmalbandSymbolStatus);
                fb2SchmalbandSymbolStatus = value;
                OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.Fb2SchmalbandSymbolStatus);
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string Fb2SchmalbandPhasenStatus
    {
        get => fb2SchmalbandPhasenStatus;
        [global::System.Diagnostics.CodeAnalysis.MemberNotNull("fb2SchmalbandPhasenStatus")]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(fb2SchmalbandPhasenStatus, value))
            {
                OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.Fb2SchmalbandPhasenStatus);
                fb2SchmalbandPhasenStatus = value;
                OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.Fb2SchmalbandPhasenStatus);
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string Fb2SchmalbandBasisbandStatus
    {
        get => fb2SchmalbandBasisbandStatus;
        [global::System.Diagnostics.CodeAnalysis.MemberNotNull("fb2SchmalbandBasisbandStatus")]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(fb2SchmalbandBasisbandStatus, value))
            {
                OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.Fb2SchmalbandBasisbandStatus);
                fb2SchmalbandBasisbandStatus = value;
                OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.Fb2SchmalbandBasisbandStatus);
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public string Fb2SchmalbandSampleStatus
    {
        get => fb2SchmalbandSampleStatus;
        [global::System.Diagnostics.CodeAnalysis.MemberNotNull("fb2SchmalbandSampleStatus")]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(fb2SchmalbandSampleStatus, value))
            {
                OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.Fb2SchmalbandSampleStatus);
                fb2SchmalbandSampleStatus = value;
                OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.Fb2SchmalbandSampleStatus);
            }
        }
    }
}
