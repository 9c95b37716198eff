/*
 * Interface whose only member, Show, takes no arguments and returns nothing.
 */
namespace MiniFrameS3
{
    public interface IKeyboardService
    {
        void Show();
    }
}
