/*
 * Resolves a view for any ViewModelBase by name convention and creates it by reflection through a
 * parameterless constructor. Unresolvable names yield a TextBlock that shows the name it looked
 * up.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Funkbruecke.App.ViewModels;

namespace Funkbruecke.App;

/// <summary>
/// Given a view model, returns the corresponding view if possible.
/// </summary>
[RequiresUnreferencedCode(
    "Diese Ansichtszuordnung nutzt Reflexion und ist deshalb nicht trimming-freundlich.",
    Url = "https://docs.avaloniaui.net/docs/concepts/view-locator")]
public class ViewLocator : IDataTemplate
{
    public Control? Build(object? param)
    {
        if (param is null)
            return null;
        
        // Replaces every "ViewModel" occurrence, including in the namespace. For example,
        // ...ViewModels.MainWindowViewModel becomes ...Views.MainWindowView.
        var name = param.GetType().FullName!.Replace("ViewModel", "View", StringComparison.Ordinal);
        var type = Type.GetType(name);

        if (type != null)
        {
            return (Control)Activator.CreateInstance(type)!;
        }
        
        return new TextBlock { Text = "Ansicht nicht gefunden: " + name };
    }
    
    public bool Match(object? data)
    {
        return data is ViewModelBase;
    }
}
