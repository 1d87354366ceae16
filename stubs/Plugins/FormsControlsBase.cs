// Stand-in for FormsControls.Base (+ the imported FormsControls.Droid): page transition animations.
// AnimationNavigationPage is a NavigationPage that tells an IAnimationPage when its push/pop animation
// starts and ends; no animation is drawn.
using Xamarin.Forms;

namespace FormsControls.Base
{
    // Values are milliseconds.
    public enum AnimationDuration
    {
        Short = 250,
        Medium = 300,
        Normal = 400,
    }

    public enum AnimationSubtype
    {
        Default,
        FromLeft,
        FromRight,
        FromTop,
        FromBottom,
    }

    public interface IPageAnimation
    {
        AnimationDuration Duration { get; }
        AnimationSubtype Subtype { get; }
    }

    public class PageAnimation : IPageAnimation
    {
        public AnimationDuration Duration { get; set; } = AnimationDuration.Medium;
        public AnimationSubtype Subtype { get; set; } = AnimationSubtype.Default;
    }

    public class PushPageAnimation : PageAnimation { }

    public class FadePageAnimation : PageAnimation { }

    public class SlidePageAnimation : PageAnimation { }

    public interface IAnimationPage
    {
        IPageAnimation PageAnimation { get; }
        void OnAnimationStarted(bool isPopAnimation);
        void OnAnimationFinished(bool isPopAnimation);
    }

    public class AnimationNavigationPage : NavigationPage
    {
        public AnimationNavigationPage() { Hook(); }

        public AnimationNavigationPage(Page root) : base(root) { Hook(); }

        void Hook()
        {
            Pushed += (s, e) => Animate(e.Page, false);
            Popped += (s, e) => Animate(e.Page, true);
        }

        static void Animate(Page page, bool isPop)
        {
            if (page is IAnimationPage animated)
            {
                animated.OnAnimationStarted(isPop);
                animated.OnAnimationFinished(isPop);
            }
        }
    }
}

namespace FormsControls.Droid
{
    // Imported (unused) by ChatOtherInfo: the namespace only.
    public static class Main { }
}
