/*
 * Choice of never, on request, or always opening in the application.
 */
namespace Valrarix.Aktenfinder.Enums {
    public enum OpenInApp
    {
        Never,
        UponRequest,
        Always
    }
}
