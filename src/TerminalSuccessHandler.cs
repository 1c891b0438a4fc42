/// <summary>
/// Callback type receiving a successful Terminal and an ignore-focus flag.
/// </summary>
public delegate void TerminalSuccessHandler(Terminal terminal, bool ignoreFocus);
