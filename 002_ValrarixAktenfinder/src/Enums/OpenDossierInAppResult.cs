/*
 * Outcomes of opening dossiers in an application; Unknown is the default value 0, and the others
 * name success or a specific failure.
 */
namespace Valrarix.Aktenfinder.Enums {
    public enum OpenDossierInAppResult
    {
        Unknown,
        NoDossiers,
        Success,
        ErrorCreatingProcess,
        WrongParameters,
        BugInSource,
        ErrorCallingApp,
        CommandNotSent,
        Timeout,
        TaskFailed,
        ErrorDuringExecution,
        TaskIgnored
    }
}
