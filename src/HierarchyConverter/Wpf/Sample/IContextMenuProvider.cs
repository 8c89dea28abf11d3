/*
 * Declares one method through which an implementer returns a sequence of commands.
 */
namespace HierarchyConverter.Wpf.Sample
{
    using System.Collections.Generic;
    using System.Windows.Input;

    public interface IContextMenuProvider
    {
        IEnumerable<ICommand> ProvideCommands();
    }
}
