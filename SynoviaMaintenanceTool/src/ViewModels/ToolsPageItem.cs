/*
 * Holds one entry of the tools page: a title, the label for its button and the command the button
 * runs, all set once in the constructor.
 */
using System.Windows.Input;

namespace Synovia.MaintenanceTool.ViewModels
{
    public class ToolsPageItem
    {
        public ToolsPageItem(string title, string buttonLabel, ICommand buttonCommand)
        {
            Title = title;
            ButtonLabel = buttonLabel;
            ButtonCommand = buttonCommand;
        }

        public string Title { get; }

        public string ButtonLabel { get; }

        public ICommand ButtonCommand { get; }
    }
}
