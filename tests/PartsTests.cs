/*
 * Tests standalone parts outside a Session: the EventMessenger's priority dispatch and event use,
 * and layout components built on bare GameObjects and advanced by FrameLoop. Part creates each
 * component on an inactive object, so fields can be set before it is activated. The layout test
 * resets FrameLoop and Screen.width in finally, because both are static.
 */
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class PartsTests
{
    [Fact]
    public void EventBus_RunsListenersByPriority_AUsedEventStopsTheRest_AndRemovedListenersAreNotRun()
    {
        var bus = new EventMessenger();
        var ran = new List<string>();
        // The delegate is kept in a variable so that the same instance can be removed later.
        EventMessenger.EventDelegate<HomeButtonEvent> user = e => { ran.Add("high"); e.Use(); };
        bus.AddListener<HomeButtonEvent>(e => ran.Add("low"), EventMessenger.Priority.low);
        bus.AddListener<HomeButtonEvent>(e => ran.Add("highest"), EventMessenger.Priority.highest);
        bus.AddListener<HomeButtonEvent>(e => ran.Add("normal"));
        // Listeners run highest, normal, low, whatever order they were added in. The one added
        // without a priority runs in the normal place.
        bus.Raise(new HomeButtonEvent());
        Assert.Equal("highest normal low", string.Join(" ", ran));

        ran.Clear();
        // A high listener that calls Use stops every listener after it, so normal and low are
        // skipped, while highest has already run.
        bus.AddListener(user, EventMessenger.Priority.high);
        bus.Raise(new HomeButtonEvent());
        Assert.Equal("highest high", string.Join(" ", ran));

        ran.Clear();
        // Once it is removed, the original three run again.
        bus.RemoveListener(user);
        bus.Raise(new HomeButtonEvent());
        Assert.Equal("highest normal low", string.Join(" ", ran));
    }

    /// <summary>
    /// The object starts inactive, so the component's Unity start-up callbacks wait until the
    /// caller activates it. SetParent with false keeps the local transform values instead of the
    /// world position.
    /// </summary>
    static T Part<T>(string name, Transform parent = null) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    [Fact]
    public void LayoutParts_PlaceChildrenOnACircle_ScaleFromScreenWidth_StretchCarouselItems_AndTheToggleFollowsClicksAndDrags()
    {
        FrameLoop.Reset();
        try
        {
            var grid = Part<CircularGrid>("grid");
            // With radius 110, the four children are expected at distance 100 on the axes, in the
            // order right, up, left, down.
            grid.radius = new FloatReactiveProperty(110);
            var children = new RectTransform[4];
            for (int i = 0; i < 4; i++) (children[i] = (RectTransform)Part<Image>("child" + i, grid.transform).transform).gameObject.SetActive(true);
            grid.gameObject.SetActive(true);

            var scaler = Part<ReferenceScaleUI>("scaler");
            scaler.gameObject.SetActive(true);
            var view = Part<ScrollRect>("view");
            ((RectTransform)view.transform).sizeDelta = new Vector2(600, 300);
            var item = Part<CarouselItem>("item", view.transform);
            view.gameObject.SetActive(true);
            item.Setup(view);
            // The scaler's scale is screen width over 750: 375 gives 0.5, 1500 gives 2.
            Screen.width = 375;
            // Frames are stepped before the checks so that the components' frame-driven updates
            // have run.
            FrameLoop.Step(); FrameLoop.Step(); FrameLoop.Step();

            var expected = new[] { (100f, 0f), (0f, 100f), (-100f, 0f), (0f, -100f) };
            for (int i = 0; i < 4; i++)
            {
                Assert.Equal(expected[i].Item1, children[i].anchoredPosition.x, 3);
                Assert.Equal(expected[i].Item2, children[i].anchoredPosition.y, 3);
            }
            Assert.Equal(0.5f, scaler.transform.localScale.x, 4);
            // The carousel item takes the view's 600 width as its preferred width.
            Assert.Equal(600f, item.GetComponent<LayoutElement>().preferredWidth);

            ((RectTransform)view.transform).sizeDelta = new Vector2(450, 300);
            Screen.width = 1500;
            FrameLoop.Step();
            Assert.Equal(2f, scaler.transform.localScale.y, 4);
            // Once the scaler is destroyed, a later width of 750 leaves its last scale at 2. The
            // item has meanwhile followed the view's resize to 450.
            UnityEngine.Object.Destroy(scaler.gameObject);
            FrameLoop.Step();
            Screen.width = 750;
            FrameLoop.Step();
            Assert.Equal(2f, scaler.transform.localScale.y, 4);
            Assert.Equal(450f, item.GetComponent<LayoutElement>().preferredWidth);

            var toggle = Part<SliderToggle>("toggle");
            toggle.onText = new GameObject("on");
            toggle.offText = new GameObject("off");
            toggle.backgroundImage = toggle.gameObject.AddComponent<Image>();
            toggle.slider = toggle.gameObject.AddComponent<Slider>();
            toggle.toggleButton = toggle.gameObject.AddComponent<Button>();
            toggle.onColor = new Color(0, 1, 0, 1);
            toggle.offColor = new Color(1, 0, 0, 1);
            toggle.gameObject.SetActive(true);
            // The toggle starts off, with the on text hidden.
            Assert.False(toggle.onText.activeSelf);

            // A click turns it on: the slider goes to 1, the on text shows and the background
            // takes onColor, whose green is 1.
            toggle.toggleButton.onClick.Invoke();
            Assert.True(toggle.toggle.Value);
            Assert.Equal(1f, toggle.slider.value);
            Assert.True(toggle.onText.activeSelf && !toggle.offText.activeSelf);
            Assert.Equal(1f, toggle.backgroundImage.color.g);

            // Setting the slider snaps it to an end: 0.3 becomes 0 and off, and 0.8 becomes 1 and
            // on.
            toggle.slider.value = 0.3f;
            Assert.False(toggle.toggle.Value);
            Assert.Equal(0f, toggle.slider.value);
            Assert.True(toggle.offText.activeSelf && !toggle.onText.activeSelf);
            Assert.Equal(1f, toggle.backgroundImage.color.r);

            toggle.slider.value = 0.8f;
            Assert.True(toggle.toggle.Value);
            Assert.Equal(1f, toggle.slider.value);
        }
        finally
        {
            // Puts the static screen width back to 750 and clears FrameLoop, even when an assert
            // fails.
            Screen.width = 750;
            FrameLoop.Reset();
        }
    }
}
