// Stand-in for the application's JalmenexAlta.Messages library: the command that shows an error in
// the main window's footer.
namespace JalmenexAlta.Messages.Commands;

public sealed class AddMessageToFooter(Exception exception)
{
    public Exception Exception { get; } = exception;
}
