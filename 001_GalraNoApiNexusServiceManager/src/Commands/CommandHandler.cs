/*
 * Signature for a command callback that takes one untyped parameter and returns nothing.
 */
namespace GalraNo.Api.Nexus.ServiceManager.Commands
{
    public delegate void CommandHandler(object parameter);
}
