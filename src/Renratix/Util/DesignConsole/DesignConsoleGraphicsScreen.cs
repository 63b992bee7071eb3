using System;
using UnityEngine;
using UnityEngine.UI;

namespace Renratix.Util.DesignConsole
{

    /// <summary>
    /// Design console screen that allows viewing and changing graphics settings
    /// </summary>
    public class DesignConsoleGraphicsScreen : DesignConsoleScreen
    {

        /// <summary>
        /// Creates a screen for this kind of design console.
        /// </summary>
        public DesignConsoleGraphicsScreen(DesignConsoleDisplayer displayer)
            : base("Graphics Settings")
        {
            // The toggle starts checked only if a displayer already exists in the scene, so it
            // reflects overlays created by an earlier visit to this screen.
            FrameRateDisplayer frameRateDisplayer = FindFrameRateDisplayerComponent();
            AddToggle("Show Frame Rate", frameRateDisplayer != null, SetFrameRateDisplayerVisible);
            // With no displayer the grid shows index 0. Otherwise only an RC of exactly 0.2 maps
            // to "More responsive" and any other value shows "Smoother".
            AddSelectionGrid("Frame rate updating", frameRateDisplayer == null ? 0 : (frameRateDisplayer.RC == 0.2f ? 0 : 1), new string[] { "More responsive", "Smoother" }, delegate(int value)
            {
                // The displayer is looked up again at change time because the toggle above may
                // have created or destroyed it since this screen was built.
                FrameRateDisplayer component = FindFrameRateDisplayerComponent();
                if (component)
                {
                    // 0.2 and 2 are the filter time constants in seconds, so "Smoother" averages
                    // frame rates over a window roughly ten times longer.
                    if (value == 0)
                    {
                        component.RC = 0.2f;
                    }
                    else
                    {
                        component.RC = 2f;
                    }
                }
            });
            AddSelectionGrid("Quality Level", QualitySettings.GetQualityLevel(), QualitySettings.names, delegate(int value)
            {
                QualitySettings.SetQualityLevel(value);
                // The screen is rebuilt rather than patched, because whether the Custom controls
                // below appear depends on the level active at construction time.
                displayer.PopScreen();
                displayer.PushScreen(new DesignConsoleGraphicsScreen(displayer));
            }, 3);
            // The detailed controls are built only when the active level is named "Custom", so
            // edits don't silently alter a named preset.
            if (QualitySettings.names[QualitySettings.GetQualityLevel()] == "Custom")
            {
                AddText("<b><size=40>Rendering</size></b>");
                AddIntSlider("Pixel Light Count", 0, 4, QualitySettings.pixelLightCount, delegate(float value)
                {
                    QualitySettings.pixelLightCount = (int)value;
                });
                // masterTextureLimit is the number of mip levels dropped, so grid index 0..3 maps
                // directly to full, half, quarter and eighth resolution.
                AddSelectionGrid("Texture Quality", QualitySettings.masterTextureLimit, new string[] { "Full Res", "Half Res", "Quarter Res", "Eighth Res" }, delegate(int value)
                {
                    QualitySettings.masterTextureLimit = value;
                }, 2);
                AddEnumSelectionGrid<AnisotropicFiltering>("Anistropic Textures", QualitySettings.anisotropicFiltering, delegate(AnisotropicFiltering value)
                {
                    QualitySettings.anisotropicFiltering = value;
                }, -1);
                AddSelectionGrid("Anti Aliasing", GetAntiAliasing(), new string[] { "Off", "2X", "4X", "8X" }, new DesignConsoleSelectionGridControl.OnChanged(SetAntiAliasing));
                AddToggle("Realtime Reflection Probes", QualitySettings.realtimeReflectionProbes, delegate(bool value)
                {
                    QualitySettings.realtimeReflectionProbes = value;
                });
                AddToggle("Billboards Face Camera", QualitySettings.billboardsFaceCameraPosition, delegate(bool value)
                {
                    QualitySettings.billboardsFaceCameraPosition = value;
                });
                AddText("<b><size=40>Shadows</size></b>");
                AddEnumSelectionGrid<ShadowProjection>("Shadow Projection", QualitySettings.shadowProjection, delegate(ShadowProjection value)
                {
                    QualitySettings.shadowProjection = value;
                }, -1);
                AddSlider("Shadow Distance", 15f, 150f, QualitySettings.shadowDistance, delegate(float value)
                {
                    QualitySettings.shadowDistance = value;
                });
                // Cascade counts 0, 2 and 4 map to grid index by halving, so 4 cascades becomes
                // index 2. A count of 1 would halve to index 0 and show as "none".
                AddSelectionGrid("Shadow Cascades", QualitySettings.shadowCascades / 2, new string[] { "none", "two", "four" }, delegate(int value)
                {
                    QualitySettings.shadowCascades = value * 2;
                });

                DesignConsoleSliderControl twoCascadeSplit = new DesignConsoleSliderControl("Cascade 2 Split", 0f, 1f, () => QualitySettings.shadowCascade2Split, delegate(float value)
                {
                    QualitySettings.shadowCascade2Split = value;
                });
                // Only the split matching the current cascade count is shown, and the predicate is
                // re-evaluated so the group follows the grid above.
                AddGroup(() => QualitySettings.shadowCascades == 2, new DesignConsoleSliderControl[] { twoCascadeSplit });

                DesignConsoleSliderControl fourCascadeSplit1 = new DesignConsoleSliderControl("Cascade 4 Split 1", 0f, 1f, () => QualitySettings.shadowCascade4Split.x, delegate(float value)
                {
                    // Each split rebuilds the whole Vector3 because the property returns a copy;
                    // only the edited component changes and the other two are re-read.
                    QualitySettings.shadowCascade4Split = new Vector3(value, QualitySettings.shadowCascade4Split.y, QualitySettings.shadowCascade4Split.z);
                });
                DesignConsoleSliderControl fourCascadeSplit2 = new DesignConsoleSliderControl("Cascade 4 Split 2", 0f, 1f, () => QualitySettings.shadowCascade4Split.y, delegate(float value)
                {
                    QualitySettings.shadowCascade4Split = new Vector3(QualitySettings.shadowCascade4Split.x, value, QualitySettings.shadowCascade4Split.z);
                });
                DesignConsoleSliderControl fourCascadeSplit3 = new DesignConsoleSliderControl("Cascade 4 Split 3", 0f, 1f, () => QualitySettings.shadowCascade4Split.z, delegate(float value)
                {
                    QualitySettings.shadowCascade4Split = new Vector3(QualitySettings.shadowCascade4Split.x, QualitySettings.shadowCascade4Split.y, value);
                });
                AddGroup(() => QualitySettings.shadowCascades == 4, new DesignConsoleSliderControl[] { fourCascadeSplit1, fourCascadeSplit2, fourCascadeSplit3 });

                AddText("<b><size=40>Other</size></b>");
                AddEnumSelectionGrid<BlendWeights>("Blend Weights", QualitySettings.blendWeights, delegate(BlendWeights value)
                {
                    QualitySettings.blendWeights = value;
                }, -1);
                AddIntSlider("V Sync Count", 0, 2, QualitySettings.vSyncCount, delegate(float value)
                {
                    QualitySettings.vSyncCount = (int)value;
                });
                AddSlider("LOD Bias", 0.3f, 2f, QualitySettings.lodBias, delegate(float value)
                {
                    QualitySettings.lodBias = value;
                });
                AddIntSlider("Max LOD Level", 0, 10, QualitySettings.maximumLODLevel, delegate(float value)
                {
                    QualitySettings.maximumLODLevel = (int)value;
                });
                AddIntSlider("Particle Raycast Budget", 4, 4096, QualitySettings.particleRaycastBudget, delegate(float value)
                {
                    QualitySettings.particleRaycastBudget = (int)value;
                });
            }
        }

        /// <summary>
        /// Returns an integer for anti-aliasing for use by the selection grid in sets
        /// </summary>
        int GetAntiAliasing()
        {
            // This maps the MSAA sample count to a grid index: 2→1, 4→2, 8→3. Any other count,
            // including 0 and values like 16, shows as "Off".
            switch (QualitySettings.antiAliasing)
            {
                case 2:
                    return 1;
                case 4:
                    return 2;
                case 8:
                    return 3;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Sets the anti-aliasing based on the value from the selection grid.
        /// </summary>
        void SetAntiAliasing(int value)
        {
            // Indices outside 0..3 fall through and leave anti-aliasing unchanged.
            switch (value)
            {
                case 0:
                    QualitySettings.antiAliasing = 0;
                    break;
                case 1:
                    QualitySettings.antiAliasing = 2;
                    break;
                case 2:
                    QualitySettings.antiAliasing = 4;
                    break;
                case 3:
                    QualitySettings.antiAliasing = 8;
                    break;
            }
        }

        /// <summary>
        /// Finds the root GameObject containing the frame rate displayer component, if it exists.
        /// </summary>
        GameObject FindFrameRateDisplayer()
        {
            FrameRateDisplayer displayer = FindFrameRateDisplayerComponent();
            if (displayer != null)
            {
                return displayer.gameObject;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Finds the existing FrameRateDisplayer component, if it exists.
        /// </summary>
        FrameRateDisplayer FindFrameRateDisplayerComponent()
        {
            return GameObject.FindObjectOfType<FrameRateDisplayer>();
        }

        /// <summary>
        /// Sets whether the existing frame rate displayer is both visible and enabled.
        /// </summary>
        void SetFrameRateDisplayerVisible(bool visible)
        {
            GameObject displayer = FindFrameRateDisplayer();

            if (visible && displayer == null)
            {
                CreateFrameRateDisplayer();
            }
            else if (!visible && displayer != null)
            {
                // Destroying the root removes the Canvas, the FrameRateDisplayer and the text
                // child together.
                GameObject.Destroy(displayer);
            }
        }

        /// <summary>
        /// Creates a frame rate displayer child of a new root object.
        /// Canvases have no size restrictions so we hijack the root object's RectTransform to control the size of the text box.
        /// This prevents the UI element from being smaller than needed to display a whole string.
        /// </summary>
        void CreateFrameRateDisplayer()
        {
            GameObject parent = new GameObject("Frame Rate Display");
            Canvas canvas = parent.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            FrameRateDisplayer rateDisplayer = parent.AddComponent<FrameRateDisplayer>();

            GameObject child = new GameObject("Text Field");
            Text text = child.AddComponent<Text>();
            // Arial.ttf is the font built into Unity, so the overlay needs no project asset.
            text.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
            rateDisplayer.textBox = text;

            int min = Mathf.Min(Screen.width, Screen.height);
            // The font scales with the shorter screen side, e.g. 1080 / 20 = 54 px on a 1920x1080
            // display.
            int size = min / 20;
            text.fontSize = size;

            Shadow shadow = child.AddComponent<Shadow>();
            shadow.effectColor = new Color(0, 0, 0);
            // The shadow offset is about 1/12 of the font size, never below 1 px; 54 / 12 gives 4
            // px down and to the right.
            int distance = Mathf.Max(1, size / 12);
            shadow.effectDistance = new Vector2(distance, -distance);

            //Needed to keep the text box in the upper left corner.
            RectTransform childRect = child.GetComponent<RectTransform>();
            // The final false keeps local layout values instead of preserving world position under
            // the overlay canvas.
            childRect.SetParent(parent.transform, false);
            childRect.anchorMin = new Vector2(0, 1);
            childRect.anchorMax = new Vector2(1, 1);
            childRect.pivot = new Vector2(0, 1);
            childRect.anchoredPosition = new Vector2(0, 0);

            //Hijacking the root Canvas's RectTransform to control the size
            RectTransform parentRect = parent.GetComponent<RectTransform>();
            // The canvas rect is sized to the screen, so the text spans the full width and 10% of
            // the height, e.g. 108 px on a 1080-high screen.
            childRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, parentRect.rect.width);
            childRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, parentRect.rect.height * 0.1f);

            // The overlay survives scene loads, so it stays until the toggle destroys it.
            GameObject.DontDestroyOnLoad(parent);
        }
    }

    /// <summary>
    /// Component used to display the frame rate in the corner of the screen
    /// </summary>
    public class FrameRateDisplayer : MonoBehaviour
    {

        // The current frame rate
        float frameRate;

        // We want to change the text much less often than we calculate framerates.
        // A value of .2 seems to change often enough to be useful, but not spin crazy.
        public float RC = .2f;

        //The Text Box we need to refer to to update the text.
        public Text textBox;

        // Last value we wrote to the display.
        int lastFrameRate;

        /// <summary>
        /// Initializes the framerate displayer to give a close initial estimate of framerate.
        /// </summary>
        void Start()
        {
            // targetFrameRate is -1 when no target is set, so the first readings start below zero
            // until the filter catches up.
            frameRate = Application.targetFrameRate;
        }

        /// <summary>
        /// Updates the frame rate calculation and displays the new value, if appropriate.
        /// </summary>
        void Update()
        {
            float frameDelta = Time.unscaledDeltaTime;
            // A zero unscaled delta makes this infinity, which then carries into the filtered
            // value.
            float newRate = 1 / frameDelta;

            // Make a low-pass filter so the value we're displaying doesn't jump wildly around from frame to frame.
            frameRate += (frameDelta / (frameDelta + RC)) * (newRate - frameRate);

            // The label changes only when the rounded value changes, so small fluctuations don't
            // rebuild the string every frame.
            int ratei = (int)Mathf.Round(frameRate);
            // Only update the text when the number actually changes.
            if (ratei != lastFrameRate)
            {
                lastFrameRate = ratei;
                textBox.text = ratei + " fps";
            }
        }
    }
}
