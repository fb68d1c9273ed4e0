/*
 * Names the states of a DRC run: idle, running, passed, failed or errored.
 */
namespace ZenteVia.Presentation.Models;

public enum DrcStatus
{
    Idle,
    Running,
    Pass,
    Fail,
    Error
}
