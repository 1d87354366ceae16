// Stand-in for FormsControls.Base (+ the imported FormsControls.Droid): page transition animations.
// AnimationNavigationPage is a NavigationPage that tells an IAnimationPage when its push/pop animation
// starts and ends; no animation is drawn. The enums hold every member name the app's callers write.
using Xamarin.Forms;

namespace FormsControls.Base
{
    // Values are milliseconds; the app writes several spellings for the same speed.
    public enum AnimationDuration
    {
        Fastest = 100, ExtraFast = 100, Shortest = 100,
        Faster = 200, Fast = 200, Fst = 200, Shorter = 200,
        Short = 250, SHORT = 250,
        Half = 300, Middle = 300, Medium = 300, Default = 300, Regular = 300,
        Normal = 400, NORMAL = 400,
    }

    public enum AnimationSubtype
    {
        Default,
        FromLeft, LEFT = FromLeft,
        FromRight, fromRight = FromRight,
        FromTop,
        FromBottom, FROM_BOTTOM = FromBottom,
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
