/*
 * Declares a parameterless callback type for property change notifications.
 */
namespace AllaRia
{
    public delegate void PropertyChanged();
}
