/*
 * Three message tones: Info (0), Success (1) and Error (2).
 */
namespace Pursuit.Core.ViewModel
{
    public enum MessageTone
    {
        Info, Success, Error
    }
}
