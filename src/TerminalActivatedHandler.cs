/*
 * Callback type receiving an activated Terminal and an ignore-focus flag.
 */
using UnityEngine;

public delegate void TerminalActivatedHandler(Terminal terminal, bool ignoreFocus);
