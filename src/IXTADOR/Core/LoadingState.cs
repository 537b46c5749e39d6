/*
 * Lists the values a LoadingState can take, from ON and OFF through WAITING.
 */
namespace IXTADOR.Core
{
    public enum LoadingState
    {
        ON,
        OFF,
        APPBEHAVIOR,
        INIT,
        SCENES,
        GAME,
        WAITING
    }
}
