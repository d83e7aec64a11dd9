/*
 * Builds and refreshes the local preview overlay through the native Xmsl drawing calls. It creates
 * the background, per-input legend and title drawing modules, and computes where each input's
 * video sits in the compositor frame. It then paints "no signal" or "capture off" messages, stream
 * and recording legends, and a title line that can name the audio source. Shared state is
 * xmslPreviewData, drawLocationsByInputPortIndex, the grid counts localPreviewNumCol and
 * localPreviewNumRow, and localPreviewCycleIndex. Draw locations must be computed before
 * LocalPreview_UpdateOverlay runs, and that method does nothing until the background drawing
 * exists. Helpers map native handles back to pipeline modules, update cached start and destroy
 * state, and tear down audio playback.
 */
using Nito.AsyncEx;
using SV2.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using static System.Math;
using static SV2.Device.Interface.PipelineController.XmslPreviewData;

namespace SV2.Device.Interface
{
    internal partial class PipelineController
    {
        /// <summary>
        /// Creates whichever drawing modules are still missing, in the order background, video
        /// legends, title. A handle of 0 means "not created", so repeated calls only create what is
        /// absent. Each later stage runs only while every attempt so far has succeeded, so one
        /// failed creation skips the rest. Returns a plain success result when all attempts
        /// succeeded, otherwise an aggregate of the collected low-level results.
        /// </summary>
        private AggregateResult LocalPreview_CreateDrawingModules(
            ref NativeMethods.Xmsl_Size backgroundDrawingSize, EncoderLocalPreview localPreview)
        {
            // Gets one entry per native creation attempt made in this call.
            var results = new List<Result>();
            LowLevelReturnCode returnCode;
            string message;

            // The background is created at most once, using the caller's frame size. On success,
            // draw locations are computed straight away, so tiles exist before any overlay is
            // drawn.
            if (xmslPreviewData.BackgroundDrawing.Handle == 0UL)
            {
                xmslPreviewData.BackgroundDrawing.Parameters.m_oFrameSize = backgroundDrawingSize;
                returnCode = NativeMethods.Xmsl_CreateModule(this.lowLevelFrontEnd.SessionHandle,
                    ref xmslPreviewData.BackgroundDrawing.Parameters,
                    out xmslPreviewData.BackgroundDrawing.Handle);
                if (returnCode == 0)
                {
                    message = $"Xmsl_CreateModule of Local Preview drawing module " +
                        $"{xmslPreviewData.BackgroundDrawing.Handle} succeeded";
                    Log.Debug(message);
                    LocalPreview_ComputeDrawLocations(localPreview);
                    NativeMethods.Xmsl_StartSource(
                        xmslPreviewData.BackgroundDrawing.Handle);
                }
                else
                {
                    message = $"Xmsl_CreateModule of Local Preview drawing module failed with " +
                        $"return code {returnCode}";
                    Log.Error(message);
                }
                results.Add(new LowLevelResult(returnCode, "LocalPreview_CreateDrawingModules",
                    message));
            }
            else if (localPreview.PreviewMode == EncoderLocalPreview.Mode.Cycle ||
                (localPreviewPassedToApply?.IsEnabled == true &&
                localPreview.PreviewMode != localPreviewPassedToApply.PreviewMode))
            {
                // With the background already present, locations are recomputed in Cycle mode, so
                // each call advances to the next input. They are also recomputed when the last
                // applied preview was enabled and its mode differs from the requested one.
                LocalPreview_ComputeDrawLocations(localPreview);
            }

            if (AggregateResult.AreAllSuccess(results))
            {
                // One legend drawing per entry in VideoDrawings, created only when it is missing
                // and legends are not hidden.
                for (int i = 0; i < xmslPreviewData.VideoDrawings.Length; i++)
                {
                    var videoDrawing = xmslPreviewData.VideoDrawings[i];
                    if (videoDrawing.Handle == 0UL &&
                        localPreview.VideoInputLegendPosition !=
                        EncoderLocalPreview.TextPosition.Hidden)
                    {
                        // Legend width is the background width divided by the larger grid
                        // dimension, which LocalPreview_ComputeDrawLocations sets. For example,
                        // 1920 wide in a 2x2 grid gives 960.
                        videoDrawing.Parameters.m_oFrameSize.m_uiWidth =
                            (uint)((long)backgroundDrawingSize.m_uiWidth /
                            Max(localPreviewNumCol, localPreviewNumRow));
                        // Height is a tenth of the per-tile height. For example, 1080 / 2 / 10 =
                        // 54 pixels.
                        videoDrawing.Parameters.m_oFrameSize.m_uiHeight
                            = (uint)((long)backgroundDrawingSize.m_uiHeight /
                            Max(localPreviewNumCol, localPreviewNumRow) / 10);
                        returnCode = NativeMethods.Xmsl_CreateModule(
                            lowLevelFrontEnd.SessionHandle,
                            ref videoDrawing.Parameters, out videoDrawing.Handle);
                        if (returnCode == 0)
                        {
                            message = $"Xmsl_CreateModule of Local Preview drawing module " +
                                $"{videoDrawing.Handle} succeeded";
                            Log.Debug(message);
                            NativeMethods.Xmsl_StartSource(videoDrawing.Handle);
                        }
                        else
                        {
                            message = $"Xmsl_CreateModule of Local Preview drawing module failed with " +
                                $"return code {returnCode}";
                            Log.Error(message);
                        }
                        results.Add(new LowLevelResult(returnCode,
                            "LocalPreview_CreateDrawingModules", message));
                    }
                }
            }

            // The title module is created only if everything before succeeded, it does not exist
            // yet, the title is not blank and its position is not hidden.
            if (AggregateResult.AreAllSuccess(results) &&
                xmslPreviewData.TitleDrawing.Handle == 0UL &&
                !string.IsNullOrWhiteSpace(localPreview.Title) &&
                localPreview.TitlePosition != EncoderLocalPreview.TextPosition.Hidden)
            {
                // The title spans the full background width and a fifteenth of its height. For
                // example, 1080 / 15 = 72 pixels.
                xmslPreviewData.TitleDrawing.Parameters.m_oFrameSize.m_uiWidth =
                    backgroundDrawingSize.m_uiWidth;
                xmslPreviewData.TitleDrawing.Parameters.m_oFrameSize.m_uiHeight =
                    backgroundDrawingSize.m_uiHeight / 15U;
                returnCode = NativeMethods.Xmsl_CreateModule(lowLevelFrontEnd.SessionHandle,
                    ref xmslPreviewData.TitleDrawing.Parameters,
                    out xmslPreviewData.TitleDrawing.Handle);
                if (returnCode == 0)
                {
                    message = $"Xmsl_CreateModule of Local Preview drawing module " +
                        $"{xmslPreviewData.TitleDrawing.Handle} succeeded";
                    Log.Debug(message);
                    NativeMethods.Xmsl_StartSource(xmslPreviewData.TitleDrawing.Handle);
                }
                else
                {
                    message = $"Xmsl_CreateModule of Local Preview drawing module failed with " +
                        $"return code {returnCode}";
                    Log.Error(message);
                }
                results.Add(new LowLevelResult(returnCode,
                    "LocalPreview_CreateDrawingModules", message));
            }

            return AggregateResult.AreAllSuccess(results) ?
                new AggregateResult(ResultValue.Success, "LocalPreview_CreateDrawingModules") :
                new AggregateResult(results);
        }

        /// <summary>
        /// Walks font faces by index until enumeration returns nonzero, and selects the first face
        /// whose style is Regular. If none is Regular, no face is selected. Does nothing for an
        /// uncreated drawing.
        /// </summary>
        private void LocalPreview_ConfigureFont(DrawingData drawingData)
        {
            if (drawingData.Handle == 0UL) return;

            var fontProps = new NativeMethods.Xmsl_FontFace();
            for (uint faceIndex = 0;
                NativeMethods.Xmsl_EnumerateFontFaces(drawingData.Handle, faceIndex, ref fontProps) ==
                (0); ++faceIndex)
            {
                if (fontProps.m_eStyle == NativeMethods.Xmsl_FontStyle.Regular)
                {
                    NativeMethods.Xmsl_SelectFontFace(drawingData.Handle, ref fontProps);
                    break;
                }
            }
        }

        /// <summary>
        /// Sets the grid counts and fills drawLocationsByInputPortIndex with each shown input's
        /// rectangle in compositor coordinates. Tile mode lays several inputs out in a grid. Every
        /// other mode shows exactly one input across the whole frame.
        /// </summary>
        private void LocalPreview_ComputeDrawLocations(EncoderLocalPreview localPreview)
        {
            int numInputs = xmslPreviewData.VideoCaptures.Length;

            if (localPreview.PreviewMode == EncoderLocalPreview.Mode.Tile)
            {
                // More than two inputs always use a 2x2 grid, so at most four inputs get a tile.
                if (numInputs > 2)
                {
                    localPreviewNumCol = 2;
                    localPreviewNumRow = 2;
                }
                else if (1.0 * xmslPreviewData.XWindow.Parameters.m_oWindowRect.m_oSize.m_uiWidth /
                    xmslPreviewData.XWindow.Parameters.m_oWindowRect.m_oSize.m_uiHeight > 1.5)
                {
                    // The 1.0 factor forces floating-point division of the window width by its
                    // height. A 1920x1080 window (about 1.78) puts two inputs side by side, while
                    // 1280x1024 (1.25) stacks them.
                    localPreviewNumCol = 2;
                    localPreviewNumRow = 1;
                }
                else
                {
                    localPreviewNumCol = 1;
                    localPreviewNumRow = 2;
                }
                // Only the first cols*rows captures are placed. Keys already in the map are
                // overwritten by port index; this branch does not clear the map.
                for (int i = 0; i < Min(numInputs, localPreviewNumCol * localPreviewNumRow); i++)
                {
                    var videoCapture = xmslPreviewData.VideoCaptures[i];
                    // Placement follows the capture's port index, not the loop position, so a port
                    // keeps its tile even if captures are listed out of order. The draw location
                    // is keyed by the same port index.
                    int row = (int)videoCapture.Parameters.m_uiPortIndex / localPreviewNumCol;
                    int col = (int)videoCapture.Parameters.m_uiPortIndex % localPreviewNumCol;
                    // Tile size is the compositor frame divided by the grid, with integer division
                    // dropping remainder pixels. For example, 1920x1080 in 2x2 gives 960x540, so
                    // port 3 (row 1, col 1) gets (960,540)-(1920,1080).
                    int compositorWidth = (int)xmslPreviewData.Compositor.Parameters.m_oFrameSize.m_uiWidth / localPreviewNumCol;
                    int compositorHeight = (int)xmslPreviewData.Compositor.Parameters.m_oFrameSize.m_uiHeight / localPreviewNumRow;
                    drawLocationsByInputPortIndex[(int)videoCapture.Parameters.m_uiPortIndex] = new InputDrawLocation
                    {
                        VideoBounds = new Rectangle
                        {
                            Left = col * compositorWidth,
                            Top = row * compositorHeight,
                            Right = (col + 1) * compositorWidth,
                            Bottom = (row + 1) * compositorHeight,
                        },
                    };
                }
            }
            else
            {
                // The mode's integer value is used directly as the key of the single input to
                // show.
                int inputIndex = (int)localPreview.PreviewMode;
                if (localPreview.PreviewMode == EncoderLocalPreview.Mode.Cycle)
                {
                    // The post-increment makes each call pick the next input, and the modulo wraps
                    // it. With 3 inputs, successive calls show 0, 1, 2, 0.
                    inputIndex = localPreviewCycleIndex++ % numInputs;
                }

                localPreviewNumCol = 1;
                localPreviewNumRow = 1;
                // Clearing the map leaves exactly one entry, so the overlay update only touches
                // the input being shown.
                drawLocationsByInputPortIndex.Clear();
                drawLocationsByInputPortIndex[inputIndex] = new InputDrawLocation
                {
                    VideoBounds = new Rectangle
                    {
                        Left = 0,
                        Top = 0,
                        Right = (int)xmslPreviewData.Compositor.Parameters.m_oFrameSize.m_uiWidth,
                        Bottom = (int)xmslPreviewData.Compositor.Parameters.m_oFrameSize.m_uiHeight,
                    }
                };
            }
        }

        /// <summary>
        /// Repaints the overlay. It snapshots which ports have video, then clears each draw
        /// location's tile and legend and draws the matching message or legend. After that it
        /// redraws the title with an optional audio-source suffix and flushes every drawing.
        /// Returns at once if the background drawing was never created.
        /// </summary>
        private void LocalPreview_UpdateOverlay(Pipeline pipeline, EncoderLocalPreview localPreview)
        {
            if (xmslPreviewData.BackgroundDrawing.Handle == 0UL) return;

            // Fetch all the input info from the cache:

            var inputPortIndexesThatArePresent = new HashSet<int>();
            // The lock is held only while copying present port indexes, so the native drawing
            // below runs outside it.
            using (inputSignalInfoAsyncLock.Lock())
            {
                foreach (var entry in inputSignalInfoByPortIndex)
                {
                    if (entry.Value.IsVideoPresent)
                        inputPortIndexesThatArePresent.Add(entry.Value.InputPortIndex);
                }
            }

            // Update the individual video legends

            foreach (var entry in drawLocationsByInputPortIndex)
            {
                // Clear the tile area on the background drawing

                LocalPreview_ClearSurfaceRegion(xmslPreviewData.BackgroundDrawing.Handle,
                    entry.Value.VideoBounds);

                // Clear the full-size drawing also

                var drawingData = xmslPreviewData.VideoDrawings.FirstOrDefault(
                    d => d.VideoPortIndex == entry.Key);
                // drawingData is null when no legend drawing matches this port.
                // LocalPreview_DrawLegendText ignores a null drawing.
                if (drawingData != null)
                {
                    // Width is reset to the full tile width each pass because
                    // LocalPreview_DrawLegendText shrinks it to fit its text. The clear below
                    // therefore also erases a longer earlier legend. Height is left unchanged.
                    drawingData.Parameters.m_oFrameSize.m_uiWidth =
                        NativeConverters.ToNative(entry.Value.VideoBounds).m_oSize.m_uiWidth;
                    var drawBounds = new Rectangle
                    {
                        Right = (int)drawingData.Parameters.m_oFrameSize.m_uiWidth,
                        Bottom = (int)drawingData.Parameters.m_oFrameSize.m_uiHeight,
                    };
                    LocalPreview_ClearSurfaceRegion(drawingData.Handle, drawBounds);
                }

                // Draw video legend if any

                if (!inputPortIndexesThatArePresent.Contains(entry.Key))
                {
                    // A port without video gets a centered message on its background tile. Adding
                    // 1 gives a 1-based label, so port 0 shows "HDMI 1 - no signal".
                    string text = $"HDMI {entry.Key + 1} - no signal";
                    LocalPreview_DrawCenteredText(entry.Value, text);
                }
                else if (pipeline.Modules.FirstOrDefault(m => m is VideoCapture &&
                    ((VideoCapture)m).PortIndex == entry.Key) is VideoCapture videoCapture)
                {
                    // A present port gets text only if the pipeline has a VideoCapture on that
                    // port; otherwise its tile just stays cleared.
                    if (videoCapture.Settings.UserAction == UserAction.Start)
                    {
                        var sb = new StringBuilder("HDMI ");
                        sb.Append(videoCapture.PortIndex + 1);
                        // Stream and recording counts are added only when the capture has a native
                        // instance. For example, two streamers and one Recorder downstream of port
                        // 0 give "HDMI 1 (2 streams / 1 recording)".
                        if (xmslInstanceDataByModuleID.ContainsKey(videoCapture.ModuleID))
                        {
                            var recipients = new List<IModule>();
                            GetDownstreamTerminalModules(videoCapture, recipients);
                            int numStreams = recipients.Count(
                                m => Pipeline.IsAStreamerModule(m));
                            int numRecordings = recipients.Count(m => m is Recorder);
                            if (numStreams > 0 || numRecordings > 0)
                            {
                                sb.Append(" (");
                                if (numStreams == 1) sb.Append("1 stream");
                                else if (numStreams > 1) sb.Append(numStreams).Append(" streams");
                                if (numStreams > 0 && numRecordings > 0) sb.Append(" / ");
                                if (numRecordings == 1) sb.Append("1 recording");
                                else if (numRecordings > 1) sb.Append(numRecordings).Append(" recordings");
                                sb.Append(")");
                            }
                        }
                        LocalPreview_DrawLegendText(drawingData, sb.ToString());
                    }
                    else
                    {
                        string text = $"HDMI {entry.Key + 1} - capture off";
                        // A capture that is not started shows its message centered on the tile
                        // while its native instance exists, and as a legend otherwise.
                        if (xmslInstanceDataByModuleID.ContainsKey(videoCapture.ModuleID))
                        {
                            LocalPreview_DrawCenteredText(entry.Value, text);
                        }
                        else
                        {
                            LocalPreview_DrawLegendText(drawingData, text);
                        }
                    }
                }
            }

            // Title width follows the background width. Its bounds start at the origin and are
            // cleared on both the background and the title drawing before redrawing.
            xmslPreviewData.TitleDrawing.Parameters.m_oFrameSize.m_uiWidth =
                xmslPreviewData.BackgroundDrawing.Parameters.m_oFrameSize.m_uiWidth;

            var titleDrawBounds = new Rectangle
            {
                Right = (int)xmslPreviewData.TitleDrawing.Parameters.m_oFrameSize.m_uiWidth,
                Bottom = (int)xmslPreviewData.TitleDrawing.Parameters.m_oFrameSize.m_uiHeight,
            };
            LocalPreview_ClearSurfaceRegion(xmslPreviewData.BackgroundDrawing.Handle, titleDrawBounds);
            LocalPreview_ClearSurfaceRegion(xmslPreviewData.TitleDrawing.Handle, titleDrawBounds);
            var sb2 = new StringBuilder(localPreview.Title);
            // The audio suffix is added only when audio is enabled on the device and the preview
            // includes it. The port is shown as Microphone, as "Line In" with the index minus 3,
            // or as HDMI with the index plus 1. For example, index 1 that is neither microphone
            // nor analog gives "HDMI 2".
            if (isAudioEnabledOnDevice && localPreview.IncludeAudio)
            {
                sb2.Append(" (Audio Source: ");
                if (lowLevelFrontEnd.MicrophoneInputPortIndex == localPreview.AudioInputPortIndex)
                {
                    sb2.Append("Microphone)");
                }
                else
                {
                    if (lowLevelFrontEnd.AnalogAudioInputPortIndices.Contains(
                        localPreview.AudioInputPortIndex))
                    {
                        sb2.Append("Line In " + (localPreview.AudioInputPortIndex - 3) + ")");
                    }
                    else
                    {
                        sb2.Append("HDMI " + (localPreview.AudioInputPortIndex + 1) + ")");
                    }
                }
            }

            LocalPreview_DrawLegendText(xmslPreviewData.TitleDrawing, sb2.ToString());

            // Flushing comes after all drawing, and covers every legend drawing, including those
            // not redrawn this pass.
            NativeMethods.Xmsl_FlushDrawing(xmslPreviewData.BackgroundDrawing.Handle);
            foreach (var videoDrawing in xmslPreviewData.VideoDrawings)
            {
                NativeMethods.Xmsl_FlushDrawing(videoDrawing.Handle);
            }
            NativeMethods.Xmsl_FlushDrawing(xmslPreviewData.TitleDrawing.Handle);
        }

        /// <summary>
        /// Fills the rectangle with an all-zero ARGB pixel (alpha 0) to erase it. Skips uncreated
        /// drawings.
        /// </summary>
        private void LocalPreview_ClearSurfaceRegion(ulong handle, Rectangle bounds)
        {
            if (handle == 0UL) return;

            var region = NativeConverters.ToNative(bounds);
            var v = new NativeMethods.Xmsl_ArgbPixel
            {
                Alpha = 0,
                Red = 0,
                Green = 0,
                Blue = 0,
            };
            NativeMethods.Xmsl_DrawSolidRectangle(handle, ref region, ref v);
        }

        /// <summary>
        /// Draws a left-aligned legend tile inside a legend drawing, sized from the frame height.
        /// The font is 70% of that height, and the leftover height sets the margin and border.
        /// Example: frame height 54 gives font 37; with text 40 high, margin is (54-40)/4 = 3 and
        /// border is (14-6)/2 = 4. The text then sits at x=4, y=54-3-4-40 = 7, and the tile at
        /// (0,3) with height 48. Nothing is drawn for a null drawing, blank text, or when measuring
        /// the text fails.
        /// </summary>
        private void LocalPreview_DrawLegendText(DrawingData drawingData, string text)
        {
            if (drawingData == null || string.IsNullOrWhiteSpace(text)) return;
            var frameSize = drawingData.Parameters.m_oFrameSize;
            var fontSize = frameSize.m_uiHeight * 7U / 10U;

            NativeMethods.Xmsl_Size textSize = new NativeMethods.Xmsl_Size();
            NativeMethods.Xmsl_Pos renderOriginBL = new NativeMethods.Xmsl_Pos();
            NativeMethods.Xmsl_Pos renderOriginTL = new NativeMethods.Xmsl_Pos();
            var returnCode = NativeMethods.Xmsl_GetTextSize(drawingData.Handle,
                text, fontSize, ref textSize, ref renderOriginBL, ref renderOriginTL);
            if (returnCode == LowLevelReturnCode.Success)
            {
                var legendTileMarginSize = new NativeMethods.Xmsl_Size
                {
                    m_uiWidth = (frameSize.m_uiHeight - textSize.m_uiHeight) / 4,
                    m_uiHeight = (frameSize.m_uiHeight - textSize.m_uiHeight) / 4,
                };
                var legendTileBorderSize = new NativeMethods.Xmsl_Size
                {
                    m_uiWidth = (frameSize.m_uiHeight - textSize.m_uiHeight -
                        legendTileMarginSize.m_uiHeight * 2) / 2,
                    m_uiHeight = (frameSize.m_uiHeight - textSize.m_uiHeight -
                        legendTileMarginSize.m_uiHeight * 2) / 2,
                };
                var legendTextBounds = new NativeMethods.Xmsl_Rect
                {
                    m_oSize = new NativeMethods.Xmsl_Size
                    {
                        m_uiWidth = Min(frameSize.m_uiWidth, textSize.m_uiWidth),
                        m_uiHeight = Min(frameSize.m_uiHeight, textSize.m_uiHeight),
                    },
                    m_oPos = new NativeMethods.Xmsl_Pos
                    {
                        m_iY = Max(0, (int)(frameSize.m_uiHeight - legendTileMarginSize.m_uiHeight -
                            legendTileBorderSize.m_uiHeight - textSize.m_uiHeight)),
                        m_iX = (int)legendTileBorderSize.m_uiWidth,
                    },
                };
                var legendTileBounds = new NativeMethods.Xmsl_Rect
                {
                    m_oSize = new NativeMethods.Xmsl_Size
                    {
                        m_uiWidth = Min(frameSize.m_uiWidth,
                            legendTextBounds.m_oSize.m_uiWidth + 2 * legendTileBorderSize.m_uiWidth),
                        m_uiHeight = Min(frameSize.m_uiHeight,
                            legendTextBounds.m_oSize.m_uiHeight + 2 * legendTileBorderSize.m_uiHeight),
                    },
                    m_oPos = new NativeMethods.Xmsl_Pos
                    {
                        m_iX = Max(0, legendTextBounds.m_oPos.m_iX - (int)legendTileBorderSize.m_uiWidth),
                        m_iY = Max(0, legendTextBounds.m_oPos.m_iY - (int)legendTileBorderSize.m_uiHeight),
                    },
                };

                // The tile area is first set to an all-zero pixel, then painted with
                // foregroundTileColor, so the old legend content is replaced rather than kept
                // under the new tile.
                var clearColor = new NativeMethods.Xmsl_ArgbPixel();
                NativeMethods.Xmsl_DrawSolidRectangle(drawingData.Handle,
                    ref legendTileBounds, ref clearColor);
                NativeMethods.Xmsl_DrawSolidRectangle(drawingData.Handle,
                    ref legendTileBounds, ref foregroundTileColor);
                // The text origin is offset by the bottom-left render origin reported by
                // Xmsl_GetTextSize and clamped at 0.
                var textOrigin = new NativeMethods.Xmsl_Pos
                {
                    m_iX = Max(0, legendTextBounds.m_oPos.m_iX + renderOriginBL.m_iX),
                    m_iY = Max(0, legendTextBounds.m_oPos.m_iY + renderOriginBL.m_iY),
                };
                NativeMethods.Xmsl_DrawText(drawingData.Handle, text, fontSize, ref textOrigin,
                    ref foregroundTextColor, ref legendTextBounds, true);

                // Shrinks the drawing's frame width to margins plus borders plus text, and never
                // grows it. With the example above and text 200 wide, 2*3 + 2*4 + 200 = 214.
                // LocalPreview_UpdateOverlay restores the full width before the next draw.
                if (drawingData.Parameters.m_oFrameSize.m_uiWidth >
                    legendTileMarginSize.m_uiWidth * 2 + legendTileBorderSize.m_uiWidth * 2 +
                    textSize.m_uiWidth)
                {
                    drawingData.Parameters.m_oFrameSize.m_uiWidth =
                        legendTileMarginSize.m_uiWidth * 2 + legendTileBorderSize.m_uiWidth * 2 +
                        textSize.m_uiWidth;
                }

                // Finishes with Xmsl_DrawSolidRectangleEx over the tile, using an opaque black and
                // a half-transparent black (alpha 127).
                var fgcolor = new NativeMethods.Xmsl_ArgbPixel
                    { Alpha = 255, Red = 0, Green = 0, Blue = 0 };
                var bgcolor = new NativeMethods.Xmsl_ArgbPixel
                    { Alpha = 127, Red = 0, Green = 0, Blue = 0 };
                NativeMethods.Xmsl_DrawSolidRectangleEx(drawingData.Handle,
                    ref legendTileBounds, ref bgcolor, ref fgcolor);
            }
        }

        /// <summary>
        /// Draws a message centered in a tile on the background drawing. The text may use at most
        /// 90% of the tile width. The font starts at a fifth of the tile height and shrinks until
        /// the text fits. Example: a 960x540 tile gives a width limit of 864, a starting font of
        /// 108 and a margin of 32x18.
        /// </summary>
        private void LocalPreview_DrawCenteredText(InputDrawLocation drawLocation, string text)
        {
            Rectangle drawBounds = drawLocation.VideoBounds;
            var drawBoundsSize = drawBounds.GetSize();
            var textSizeLimit = new Size
            {
                Width = drawBoundsSize.Width * 9 / 10,
                Height = drawBoundsSize.Height,
            };
            var textMarginSize = new Size
            {
                Width = drawBoundsSize.Width / 30,
                Height = drawBoundsSize.Height / 30,
            };
            uint fontSize = (uint)(textSizeLimit.Height / 5);
            var textSize = new NativeMethods.Xmsl_Size();
            var renderOriginBL = new NativeMethods.Xmsl_Pos();
            var renderOriginTL = new NativeMethods.Xmsl_Pos();

            // Each pass measures the text, records the font if it fits, and stops. Otherwise the
            // font drops by one while still above 10, so the smallest size tried is 11. If nothing
            // fits, minFontSize stays 0 and nothing is drawn. After a break, textSize holds the
            // measurement for the chosen font.
            uint minFontSize = 0;
            do
            {
                NativeMethods.Xmsl_GetTextSize(xmslPreviewData.BackgroundDrawing.Handle, text,
                    fontSize, ref textSize, ref renderOriginBL, ref renderOriginTL);
                if (textSize.m_uiWidth <= textSizeLimit.Width) minFontSize = fontSize;
                if (minFontSize != 0) break;
            } while (--fontSize > 10);

            if (minFontSize > 0)
            {
                var drawBoundsNative = NativeConverters.ToNative(drawBounds);
                // Centers the text in the tile. For example, a tile at left 960 and 960 wide with
                // text 400 wide gives x = 960 + 280 = 1240.
                var origin = new NativeMethods.Xmsl_Pos
                {
                    m_iY = drawBounds.Top + (drawBoundsSize.Height - (int)textSize.m_uiHeight) / 2,
                    m_iX = drawBounds.Left + (drawBoundsSize.Width - (int)textSize.m_uiWidth) / 2,
                };
                var bounds = new NativeMethods.Xmsl_Rect
                {
                    m_oPos = origin,
                    m_oSize = textSize,
                };
                // The backing box grows by the margin on every side. It is then clamped so its
                // position stays within the tile and its size is no larger than the tile.
                bounds.m_oPos.m_iX -= textMarginSize.Width;
                bounds.m_oPos.m_iY -= textMarginSize.Height;
                bounds.m_oSize.m_uiWidth += (uint)(2 * textMarginSize.Width);
                bounds.m_oSize.m_uiHeight += (uint)(2 * textMarginSize.Height);

                bounds.m_oPos.m_iX = Min(Max(
                    bounds.m_oPos.m_iX, drawBoundsNative.m_oPos.m_iX),
                    drawBoundsNative.m_oPos.m_iX + (int)drawBoundsNative.m_oSize.m_uiWidth);
                bounds.m_oPos.m_iY = Min(Max(
                    bounds.m_oPos.m_iY, drawBoundsNative.m_oPos.m_iY),
                    drawBoundsNative.m_oPos.m_iY + (int)drawBoundsNative.m_oSize.m_uiHeight);

                bounds.m_oSize.m_uiWidth = Min(bounds.m_oSize.m_uiWidth, drawBoundsNative.m_oSize.m_uiWidth);
                bounds.m_oSize.m_uiHeight = Min(bounds.m_oSize.m_uiHeight, drawBoundsNative.m_oSize.m_uiHeight);

                NativeMethods.Xmsl_DrawSolidRectangle(xmslPreviewData.BackgroundDrawing.Handle,
                    ref bounds, ref backgroundTileColor);

                // Shifts the origin by the reported render origin before drawing. The text is
                // clipped to the tile bounds.
                origin.m_iX += renderOriginBL.m_iX;
                origin.m_iY += renderOriginBL.m_iY;

                NativeMethods.Xmsl_DrawText(xmslPreviewData.BackgroundDrawing.Handle, text,
                    minFontSize, ref origin, ref backgroundTextColor, ref drawBoundsNative, true);
            }
        }

        /// <summary>
        /// Linearly searches the instance map for the handle and stops at the first match. It then
        /// looks up the pipeline module with that ID. Returns null when the handle is unknown or
        /// the pipeline has no such module.
        /// </summary>
        private IModule GetPipelineModuleFromXmslHandle(ulong handle, Pipeline pipeline)
        {
            IModule module = null;
            foreach (var entry in xmslInstanceDataByModuleID)
            {
                var xmslModuleData = entry.Value;
                if (xmslModuleData.Handle == handle)
                {
                    var moduleID = entry.Key;
                    module = pipeline.Modules.FirstOrDefault(m => m.ModuleID == moduleID);
                    break;
                }
            }
            return module;
        }

        /// <summary>
        /// Marks the first video capture with this handle as started or not started; only
        /// UserAction.Start counts as started. If no video capture matches, the audio capture is
        /// checked. An unknown handle changes nothing.
        /// </summary>
        private void LocalPreview_UpdateCacheWithStartState(ulong handle, UserAction userAction)
        {
            for (int i = 0; i < xmslPreviewData.VideoCaptures.Length; i++)
            {
                var videoCapture = xmslPreviewData.VideoCaptures[i];
                if (videoCapture.Handle == handle)
                {
                    videoCapture.IsStarted = (userAction == UserAction.Start);
                    return;
                }
            }

            if (xmslPreviewData.AudioCapture.Handle == handle)
            {
                xmslPreviewData.AudioCapture.IsStarted = (userAction == UserAction.Start);
            }
        }

        /// <summary>
        /// Resets the capture owning this handle to uncreated, unconnected and unstarted, and sets
        /// its default format. Video captures are checked first, then the audio capture. An unknown
        /// handle changes nothing.
        /// </summary>
        private void LocalPreview_UpdateCacheWithModuleDestruction(ulong handle)
        {
            for (int i = 0; i < xmslPreviewData.VideoCaptures.Length; i++)
            {
                var videoCapture = xmslPreviewData.VideoCaptures[i];
                if (videoCapture.Handle == handle)
                {
                    videoCapture.Handle = 0UL;
                    videoCapture.IsConnectedToCompositor = false;
                    videoCapture.IsStarted = false;
                    videoCapture.Parameters.m_oPixFmt =
                        NativeMethods.Xmsl_PixelFormat.XmslPixFmt_YUV420_8;
                    return;
                }
            }

            if (xmslPreviewData.AudioCapture.Handle == handle)
            {
                xmslPreviewData.AudioCapture.Handle = 0UL;
                xmslPreviewData.AudioCapture.IsConnectedToPlayback = false;
                xmslPreviewData.AudioCapture.IsStarted = false;
                xmslPreviewData.AudioCapture.Parameters.m_eFormat =
                    NativeMethods.Xmsl_AudioFormat.XmslAudioFormat_16BitStereo48000Hz;
            }
        }

        /// <summary>
        /// Fails without native calls when audio is disabled on the device or no playback module
        /// exists. Otherwise it destroys the module.
        /// </summary>
        private Result LocalPreview_DestroyAudioPlayback()
        {
            if (!isAudioEnabledOnDevice)
            {
                return new Result(ResultValue.Failure,
                    "LocalPreview_DestroyAudioPlayback", "Audio is disabled across device");
            }

            if (xmslPreviewData.AudioPlayback.Handle == 0UL)
            {
                return new Result(ResultValue.Failure, "LocalPreview_DestroyAudioPlayback");
            }

            var audioPlaybackHandle = xmslPreviewData.AudioPlayback.Handle;
            var returnCode = NativeMethods.Xmsl_DestroyModule(audioPlaybackHandle);
            // The handle and connection flag are cleared even when destruction fails, so cached
            // state no longer refers to the module. The returned result still carries the native
            // return code.
            xmslPreviewData.AudioPlayback.Handle = 0UL;
            xmslPreviewData.AudioCapture.IsConnectedToPlayback = false;
            string message;
            if (returnCode == 0)
            {
                message = $"Xmsl_DestroyModule of Local Preview DisplayPort playback module " +
                    $"{audioPlaybackHandle} succeeded";
                Log.Debug(message);
            }
            else
            {
                message = $"Xmsl_DestroyModule of Local Preview DisplayPort playback module " +
                    $"{audioPlaybackHandle} failed with return code {returnCode}";
                Log.Error(message);
            }
            return new LowLevelResult(returnCode, "LocalPreview_DestroyAudioPlayback", message);
        }
    }
}
