namespace ObdaDor.OutlookAddin.Util
{
    /// <summary>
    /// A WinForms task-pane host whose WPF content can be hidden before the pane closes.
    /// </summary>
    public interface IEmbeddedWpf
    {
        void HideWpf();
    }
}
