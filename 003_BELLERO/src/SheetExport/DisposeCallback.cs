/*
 * Runs a supplied action after base component disposal, passing it the disposing flag.
 */
namespace SheetExport {
internal class DisposeCallback : System.ComponentModel.Component {
private System.Action<bool> callback;
internal DisposeCallback(System.Action<bool> onDispose) {
callback = onDispose;
}
protected override void Dispose(bool v) {
base.Dispose(v); callback.Invoke(v);
}
}
}
