/*
 * Builds stereo output from a 24-bit color image and a same-sized depth map by shifting each pixel
 * sideways by an amount read from the depth map's green byte, scaled so that byte 255 moves it
 * MaxPixelDisplacement pixels. GenerateAnaglyph writes the right-shifted pixels into one set of
 * color bytes and the left-shifted ones into the other, all in a single bitmap.
 * GenerateStereoscopic instead copies them as full pixels into two channel bitmaps. The async
 * variants run either generator on a new thread and then raise the matching completion event
 * through RaiseComplete. Results live in instance fields that the Anaglyph and Stereoscopic_*
 * properties and the Save methods read, so a generator must run before those are used.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Drawing.Imaging;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;

namespace _3DImageGenerator
{
    /// <summary>
    /// Holds four settings and up to three result bitmaps as mutable state. A generator run reads
    /// the settings from the fields while it works and does not copy them at the start, so change
    /// settings only when no run is in progress.
    /// </summary>
    public class c_3DGenerator
    {
        
        /// <summary>
        /// Largest shift in pixels, reached at depth byte 255, and also the width of the
        /// unprocessed margin at each end of a row. It is not range-checked: once it is at least
        /// half the image width, the column loop never runs.
        /// </summary>
        private int i_maxDisplacement;
        
        /// <summary>
        /// When true and a pixel moves, the gap it leaves behind is filled with a color ramp taken
        /// from neighbouring source pixels.
        /// </summary>
        private bool b_Smoothing;
        
        /// <summary>
        /// Set to a new bitmap by each GenerateAnaglyph call and null until the first one.
        /// </summary>
        private Bitmap b_Anaglyph;
        
        /// <summary>
        /// Receives the left-shifted pixels from GenerateStereoscopic and is returned as the left
        /// channel unless b_SwapRL is set.
        /// </summary>
        private Bitmap b_CH2;
        
        /// <summary>
        /// Receives the right-shifted pixels and is returned as the right channel unless b_SwapRL
        /// is set.
        /// </summary>
        private Bitmap b_CH1;
        
        /// <summary>
        /// Swaps which shift direction gets red and which gets blue/green in the anaglyph, and
        /// which of b_CH1/b_CH2 each channel property returns.
        /// </summary>
        private bool b_SwapRL;
        
        /// <summary>
        /// When true, each depth byte is replaced by 255 minus the byte before scaling, so dark
        /// areas move the most.
        /// </summary>
        private bool b_InverseDepthMap;
        
        /// <summary>
        /// Success is the value the generator returned, and userCode is handed back unchanged from
        /// the async call.
        /// </summary>
        public delegate void AnaglyphCompleteEventHandler(bool Success, object userCode);
        
        public delegate void StereoscopicCompleteEventHandler(bool Success, object userCode);
        /// <summary>
        /// Backing field for AnaglyphComplete, which RaiseComplete reads once the worker thread
        /// finishes.
        /// </summary>
        private c_3DGenerator.AnaglyphCompleteEventHandler AnaglyphCompleteEvent;
        
        public event c_3DGenerator.AnaglyphCompleteEventHandler AnaglyphComplete
        {
            // Synchronized locks on this instance, so concurrent add and remove calls can't lose a
            // subscriber while the delegate is combined.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.AnaglyphCompleteEvent += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.AnaglyphCompleteEvent -= value;
            }
        }
        private c_3DGenerator.StereoscopicCompleteEventHandler StereoscopicCompleteEvent;
        
        public event c_3DGenerator.StereoscopicCompleteEventHandler StereoscopicComplete
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.StereoscopicCompleteEvent += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.StereoscopicCompleteEvent -= value;
            }
        }
        
        public c_3DGenerator()
        {
            this.i_maxDisplacement = 12;
            this.b_Smoothing = true;
            this.b_SwapRL = false;
            this.b_InverseDepthMap = false;
        }
        
        /// <summary>
        /// Returns at once and starts a new foreground thread, which keeps the process alive until
        /// it ends. Overlapping calls on one instance all write b_Anaglyph, so read Anaglyph inside
        /// the completion handler.
        /// </summary>
        public void GenerateAnaglyphAsync(Bitmap Image, Bitmap DepthMap, object userCode)
        {
            Thread thread = new Thread(delegate()
            {
                GenerateAnaglyphAsyncLambda(Image, DepthMap, userCode);
            });
            thread.Start();
        }
        
        /// <summary>
        /// Same pattern as GenerateAnaglyphAsync, but it fills b_CH1 and b_CH2 and raises
        /// StereoscopicComplete.
        /// </summary>
        public void GenerateStereoscopicAsync(Bitmap Image, Bitmap DepthMap, object userCode)
        {
            Thread thread = new Thread(delegate()
            {
                GenerateStereoscopicAsyncLambda(Image, DepthMap, userCode);
            });
            thread.Start();
        }
        
        /// <summary>
        /// The size and format checks throw instead of returning false, so on this path a mismatch
        /// ends the thread before any completion event is raised.
        /// </summary>
        private void GenerateAnaglyphAsyncLambda(Bitmap Image, Bitmap DepthMap, object userCode)
        {
            bool success = this.GenerateAnaglyph(Image, DepthMap);
            RaiseComplete(this.AnaglyphCompleteEvent, success, userCode);
        }
        
        private void GenerateStereoscopicAsyncLambda(Bitmap Image, Bitmap DepthMap, object userCode)
        {
            bool success = this.GenerateStereoscopic(Image, DepthMap);
            RaiseComplete(this.StereoscopicCompleteEvent, success, userCode);
        }
        
        /// <summary>
        /// Calls each subscriber in turn. A subscriber whose target is an ISynchronizeInvoke, such
        /// as a Windows Forms control, and that needs marshalling is run on its own thread through
        /// a blocking Invoke; any other subscriber runs directly on the worker thread. A null
        /// handler means nobody subscribed, and nothing happens.
        /// </summary>
        private static void RaiseComplete(Delegate handler, bool success, object userCode)
        {
            if (handler == null)
            {
                return;
            }
            // Walking the invocation list lets each subscriber be marshalled separately, because
            // one event may mix UI and non-UI targets.
            foreach (Delegate d in handler.GetInvocationList())
            {
                ISynchronizeInvoke target = d.Target as ISynchronizeInvoke;
                if (target != null && target.InvokeRequired)
                {
                    target.Invoke(d, new object[] { success, userCode });
                }
                else
                {
                    d.DynamicInvoke(new object[] { success, userCode });
                }
            }
        }
        
        /// <summary>
        /// Returns true once every row is processed and false on any exception inside the try. The
        /// size and format checks throw before the try, so those errors reach the caller.
        /// </summary>
        public bool GenerateAnaglyph(Bitmap Image, Bitmap DepthMap)
        {
            if (!(Image.Width == DepthMap.Width && Image.Height == DepthMap.Height))
            {
                throw new ArgumentException("Size of Image and DepthMap are not same.");
            }
            if (!(Image.PixelFormat == PixelFormat.Format24bppRgb && Image.PixelFormat == PixelFormat.Format24bppRgb))
            {
                throw new ArgumentException("Image and/or DepthMap are/is not 24bitRGB");
            }
            try
            {
                // Locks on the bitmap objects themselves, Image first and then DepthMap, so runs
                // sharing these bitmaps wait for each other instead of locking the same bits
                // twice.
                lock (Image)
                {
                    lock (DepthMap)
                    {
                        // new Bitmap(w, h) creates a 32-bit ARGB bitmap. LockBits below asks for a
                        // 24-bit view, which GDI+ converts and writes back on UnlockBits, so the
                        // stride n fits this buffer as well.
                        this.b_Anaglyph = new Bitmap(DepthMap.Width, Image.Height);
                        Rectangle rec_A = new Rectangle(0, 0, DepthMap.Width, Image.Height);
                        // Row stride for 24-bit data, rounded up to a 4-byte boundary. Width 101
                        // gives 303 bytes, raised to 4 × (75 + 1) = 304, while width 100 stays at
                        // 300.
                        int n = DepthMap.Width * 3;
                        if (!(n % 4 == 0))
                        {
                            n = 4 * (n / 4 + 1);
                        }
                        // Scale from depth byte to pixels. With the default 12, byte 128 gives
                        // round(128 × 12 / 255) = round(6.02) = 6 and byte 255 gives exactly 12,
                        // so no shift goes past the margin.
                        double p = this.i_maxDisplacement / 255.0;
                        Rectangle rec_D = new Rectangle(0, 0, DepthMap.Width, DepthMap.Height);
                        BitmapData bmpD = DepthMap.LockBits(rec_D, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                        Rectangle rec_I = new Rectangle(0, 0, Image.Width, Image.Height);
                        BitmapData bmpI = Image.LockBits(rec_I, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                        BitmapData bmpA = this.b_Anaglyph.LockBits(rec_A, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                        int IntPrt2;
                        int IntPrt1;
                        int j;
                        // Each row is handled by two cursors at once, one per shift direction. The
                        // counter i only counts steps, and both cursors cover the same columns
                        // from maxDisplacement to width − 1 − maxDisplacement.
                        for (j = 0; j <= DepthMap.Height - 1; j++)
                        {
                            // IntPrt2 starts maxDisplacement pixels in from the last pixel of the
                            // row, not from the padding, and walks left, 3 bytes per step. IntPrt1
                            // starts at column maxDisplacement and walks right.
                            IntPrt2 = j * n + (DepthMap.Width - 1 - this.i_maxDisplacement) * 3;
                            IntPrt1 = j * n + this.i_maxDisplacement * 3;
                            int i;
                            for (i = this.i_maxDisplacement; i <= DepthMap.Width - 1 - this.i_maxDisplacement; i++)
                            {
                                int iPixDisp;
                                // Offset +1 is the green byte of a BGR pixel, so only the depth
                                // map's green channel affects the shift.
                                byte tmp = Marshal.ReadByte(bmpD.Scan0 + IntPrt2 + 1);
                                if (this.InverseDepthMap)
                                {
                                    tmp = (byte)(255 - tmp);
                                }
                                iPixDisp = (int)Math.Round(tmp * p);
                                // Right-shifted pixels go to the red byte (offset 2), or to blue
                                // and green when swapped, and the left-shift pass below does the
                                // opposite; this gives the two color halves their opposite
                                // displacements. Because this cursor walks leftwards, a later
                                // pixel overwrites an earlier one that landed on the same target.
                                if (!this.b_SwapRL)
                                {
                                    Marshal.WriteByte(bmpA.Scan0 + IntPrt2 + iPixDisp * 3 + 2, Marshal.ReadByte(bmpI.Scan0 + IntPrt2 + 2));
                                }
                                else
                                {
                                    Marshal.WriteByte(bmpA.Scan0 + IntPrt2 + iPixDisp * 3, Marshal.ReadByte(bmpI.Scan0 + IntPrt2));
                                    Marshal.WriteByte(bmpA.Scan0 + IntPrt2 + iPixDisp * 3 + 1, Marshal.ReadByte(bmpI.Scan0 + IntPrt2 + 1));
                                }
                                // Fills columns c to c + d − 1, the gap between this pixel's
                                // column c and its target c + d, with a ramp. The four-pixel read
                                // below stays inside the row only when c is at least 4.
                                if (this.b_Smoothing && !(iPixDisp == 0))
                                {
                                    // 前成分12ピクセルでスムージング
                                    byte[] tmppixel = new byte[12];
                                    // Copies the four source pixels to the left of c, each in BGR
                                    // order: bytes 0–2 are column c − 4 and bytes 9–11 are column
                                    // c − 1.
                                    Marshal.Copy(bmpI.Scan0 + IntPrt2 - 12, tmppixel, 0, 12);
                                    // Bytes 9–11 become the average of columns c − 1 and c − 2
                                    // (the near end), and bytes 0–2 the average of c − 4 and c − 3
                                    // (the far end).
                                    tmppixel[11] = (byte)Math.Round((tmppixel[11] + tmppixel[8]) / 2.0);
                                    tmppixel[10] = (byte)Math.Round((tmppixel[10] + tmppixel[7]) / 2.0);
                                    tmppixel[9] = (byte)Math.Round((tmppixel[9] + tmppixel[6]) / 2.0);
                                    tmppixel[2] = (byte)Math.Round((tmppixel[2] + tmppixel[5]) / 2.0);
                                    tmppixel[1] = (byte)Math.Round((tmppixel[1] + tmppixel[4]) / 2.0);
                                    tmppixel[0] = (byte)Math.Round((tmppixel[0] + tmppixel[3]) / 2.0);
                                    double Rstep, Gstep, Bstep;
                                    // The near-to-far difference is split into d + 1 parts, so the
                                    // ramp stops one step short of the far value. Example: d = 2,
                                    // near red 100 and far red 40 give a step of −20, so k = 0
                                    // writes 100 at c + 1 and k = 1 writes 80 at c.
                                    Rstep = (tmppixel[2] - tmppixel[11]) / (double)(iPixDisp + 1);
                                    Gstep = (tmppixel[1] - tmppixel[10]) / (double)(iPixDisp + 1);
                                    Bstep = (tmppixel[0] - tmppixel[9]) / (double)(iPixDisp + 1);
                                    int k;
                                    for (k = 0; k <= iPixDisp - 1; k++)
                                    {
                                        // Gap pixels get only the color bytes this pass owns,
                                        // leaving the other pass's channel in the same pixel
                                        // untouched.
                                        if (!this.b_SwapRL)
                                        {
                                            Marshal.WriteByte(bmpA.Scan0 + IntPrt2 + (iPixDisp - 1 - k) * 3 + 2, (byte)Math.Round(tmppixel[11] + k * Rstep));
                                        }
                                        else
                                        {
                                            Marshal.WriteByte(bmpA.Scan0 + IntPrt2 + (iPixDisp - 1 - k) * 3, (byte)Math.Round(tmppixel[9] + k * Bstep));
                                            Marshal.WriteByte(bmpA.Scan0 + IntPrt2 + (iPixDisp - 1 - k) * 3 + 1, (byte)Math.Round(tmppixel[10] + k * Gstep));
                                        }
                                    }
                                }
                                // 後成分もおなじ
                                IntPrt2 -= 3;
                                // Mirror pass for the cursor walking rightwards. Pixels move left
                                // by d to c − d, and because this cursor walks rightwards, a later
                                // pixel wins any collision.
                                tmp = Marshal.ReadByte(bmpD.Scan0 + IntPrt1 + 1);
                                if (this.InverseDepthMap)
                                {
                                    tmp = (byte)(255 - tmp);
                                }
                                iPixDisp = (int)Math.Round(tmp * p);
                                if (!this.b_SwapRL)
                                {
                                    Marshal.WriteByte(bmpA.Scan0 + IntPrt1 - iPixDisp * 3, Marshal.ReadByte(bmpI.Scan0 + IntPrt1));
                                    Marshal.WriteByte(bmpA.Scan0 + IntPrt1 - iPixDisp * 3 + 1, Marshal.ReadByte(bmpI.Scan0 + IntPrt1 + 1));
                                }
                                else
                                {
                                    Marshal.WriteByte(bmpA.Scan0 + IntPrt1 - iPixDisp * 3 + 2, Marshal.ReadByte(bmpI.Scan0 + IntPrt1 + 2));
                                }
                                // Here the gap is columns c − d + 1 to c, and the neighbours are
                                // read from the right: bytes 0–2 become the average of columns c +
                                // 1 and c + 2 (near), and bytes 9–11 the average of c + 3 and c +
                                // 4 (far).
                                if (this.b_Smoothing && !(iPixDisp == 0))
                                {
                                    byte[] tmppixel = new byte[12];
                                    Marshal.Copy(bmpI.Scan0 + IntPrt1 + 3, tmppixel, 0, 12);
                                    tmppixel[11] = (byte)Math.Round((tmppixel[11] + tmppixel[8]) / 2.0);
                                    tmppixel[10] = (byte)Math.Round((tmppixel[10] + tmppixel[7]) / 2.0);
                                    tmppixel[9] = (byte)Math.Round((tmppixel[9] + tmppixel[6]) / 2.0);
                                    tmppixel[2] = (byte)Math.Round((tmppixel[2] + tmppixel[5]) / 2.0);
                                    tmppixel[1] = (byte)Math.Round((tmppixel[1] + tmppixel[4]) / 2.0);
                                    tmppixel[0] = (byte)Math.Round((tmppixel[0] + tmppixel[3]) / 2.0);
                                    double Rstep, Bstep, Gstep;
                                    // This time the steps run from far to near, and column c − k
                                    // gets far + (d − k) × step. Example: d = 2, near blue 90 and
                                    // far blue 30 give a step of 20, so column c gets 70 and
                                    // column c − 1 gets 50.
                                    Rstep = (tmppixel[2] - tmppixel[11]) / (double)(iPixDisp + 1);
                                    Gstep = (tmppixel[1] - tmppixel[10]) / (double)(iPixDisp + 1);
                                    Bstep = (tmppixel[0] - tmppixel[9]) / (double)(iPixDisp + 1);
                                    int k;
                                    for (k = 0; k <= iPixDisp - 1; k++)
                                    {
                                        if (!this.b_SwapRL)
                                        {
                                            Marshal.WriteByte(bmpA.Scan0 + IntPrt1 - k * 3, (byte)Math.Round(tmppixel[9] + (iPixDisp - k) * Bstep));
                                            Marshal.WriteByte(bmpA.Scan0 + IntPrt1 - k * 3 + 1, (byte)Math.Round(tmppixel[10] + (iPixDisp - k) * Gstep));
                                        }
                                        else
                                        {
                                            Marshal.WriteByte(bmpA.Scan0 + IntPrt1 - k * 3 + 2, (byte)Math.Round(tmppixel[11] + (iPixDisp - k) * Rstep));
                                        }
                                    }
                                }
                                IntPrt1 += 3;
                            }
                        }
                        // UnlockBits copies the 24-bit buffer back into the 32-bit b_Anaglyph, so
                        // the result is only complete after this point.
                        DepthMap.UnlockBits(bmpD);
                        Image.UnlockBits(bmpI);
                        this.b_Anaglyph.UnlockBits(bmpA);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        
        /// <summary>
        /// Uses the same checks, locks, stride, cursors and shift rules as GenerateAnaglyph, but
        /// copies each moved pixel with all three bytes. Right-shifted pixels go into b_CH1 and
        /// left-shifted ones into b_CH2, giving two full-color views.
        /// </summary>
        public bool GenerateStereoscopic(Bitmap Image, Bitmap DepthMap)
        {
            if (!(Image.Width == DepthMap.Width && Image.Height == DepthMap.Height))
            {
                throw new ArgumentException("Size of Image and DepthMap are not same.");
            }
            if (!(Image.PixelFormat == PixelFormat.Format24bppRgb && Image.PixelFormat == PixelFormat.Format24bppRgb))
            {
                throw new ArgumentException("Image and/or DepthMap are/is not 24bitRGB");
            }
            try
            {
                lock (Image)
                {
                    lock (DepthMap)
                    {
                        // Both channels start as fresh bitmaps, so columns that no shifted pixel
                        // or ramp reaches keep the content the new bitmap started with.
                        this.b_CH2 = new Bitmap(DepthMap.Width, DepthMap.Height);
                        Rectangle rec_C2 = new Rectangle(0, 0, DepthMap.Width, DepthMap.Height);
                        this.b_CH1 = new Bitmap(DepthMap.Width, DepthMap.Height);
                        Rectangle rec_C1 = new Rectangle(0, 0, DepthMap.Width, DepthMap.Height);
                        int n = DepthMap.Width * 3;
                        if (!(n % 4 == 0))
                        {
                            n = 4 * (n / 4 + 1);
                        }
                        double p = this.i_maxDisplacement / 255.0;
                        Rectangle rec_D = new Rectangle(0, 0, DepthMap.Width, DepthMap.Height);
                        BitmapData bmpD = DepthMap.LockBits(rec_D, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                        Rectangle rec_I = new Rectangle(0, 0, Image.Width, Image.Height);
                        BitmapData bmpI = Image.LockBits(rec_I, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                        BitmapData bmpC2 = this.b_CH2.LockBits(rec_C2, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                        BitmapData bmpC1 = this.b_CH1.LockBits(rec_C1, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                        int IntPrt2;
                        int IntPrt1;
                        int j;
                        for (j = 0; j <= DepthMap.Height - 1; j++)
                        {
                            IntPrt1 = j * n + this.i_maxDisplacement * 3;
                            IntPrt2 = j * n + (DepthMap.Width - 1 - this.i_maxDisplacement) * 3;
                            int i;
                            for (i = this.i_maxDisplacement; i <= DepthMap.Width - 1 - this.i_maxDisplacement; i++)
                            {
                                int iPixDisp;
                                byte tmp = Marshal.ReadByte(bmpD.Scan0 + IntPrt2 + 1);
                                if (this.InverseDepthMap)
                                {
                                    tmp = (byte)(255 - tmp);
                                }
                                iPixDisp = (int)Math.Round(tmp * p);
                                // One 3-byte buffer serves both cursors in each iteration and is
                                // refilled before each copy.
                                byte[] rgb = new byte[3];
                                Marshal.Copy(bmpI.Scan0 + IntPrt2, rgb, 0, 3);
                                Marshal.Copy(rgb, 0, bmpC1.Scan0 + IntPrt2 + iPixDisp * 3, 3);
                                // The neighbour averages and steps match the anaglyph's
                                // right-shift pass, including its byte layout and its worked
                                // example.
                                if (this.b_Smoothing && !(iPixDisp == 0))
                                {
                                    // 前成分12ピクセルでスムージング
                                    byte[] tmppixel = new byte[12];
                                    Marshal.Copy(bmpI.Scan0 + IntPrt2 - 12, tmppixel, 0, 12);
                                    tmppixel[11] = (byte)Math.Round((tmppixel[11] + tmppixel[8]) / 2.0);
                                    tmppixel[10] = (byte)Math.Round((tmppixel[10] + tmppixel[7]) / 2.0);
                                    tmppixel[9] = (byte)Math.Round((tmppixel[9] + tmppixel[6]) / 2.0);
                                    tmppixel[2] = (byte)Math.Round((tmppixel[2] + tmppixel[5]) / 2.0);
                                    tmppixel[1] = (byte)Math.Round((tmppixel[1] + tmppixel[4]) / 2.0);
                                    tmppixel[0] = (byte)Math.Round((tmppixel[0] + tmppixel[3]) / 2.0);
                                    double Rstep, Gstep, Bstep;
                                    Rstep = (tmppixel[2] - tmppixel[11]) / (double)(iPixDisp + 1);
                                    Gstep = (tmppixel[1] - tmppixel[10]) / (double)(iPixDisp + 1);
                                    Bstep = (tmppixel[0] - tmppixel[9]) / (double)(iPixDisp + 1);
                                    int k;
                                    for (k = 0; k <= iPixDisp - 1; k++)
                                    {
                                        // Bytes 0–2 are reused as the output pixel. This works
                                        // because the steps are already computed and the loop
                                        // reads only bytes 9–11 after this point.
                                        tmppixel[0] = (byte)Math.Round(tmppixel[9] + k * Bstep);
                                        tmppixel[1] = (byte)Math.Round(tmppixel[10] + k * Gstep);
                                        tmppixel[2] = (byte)Math.Round(tmppixel[11] + k * Rstep);
                                        Marshal.Copy(tmppixel, 0, bmpC1.Scan0 + IntPrt2 + (iPixDisp - 1 - k) * 3, 3);
                                    }
                                }
                                // 後成分もおなじ
                                IntPrt2 -= 3;
                                tmp = Marshal.ReadByte(bmpD.Scan0 + IntPrt1 + 1);
                                if (this.InverseDepthMap)
                                {
                                    tmp = (byte)(255 - tmp);
                                }
                                iPixDisp = (int)Math.Round(tmp * p);
                                Marshal.Copy(bmpI.Scan0 + IntPrt1, rgb, 0, 3);
                                // The pixel lands at column c − d of b_CH2.
                                Marshal.Copy(rgb, 0, bmpC2.Scan0 + IntPrt1 + -iPixDisp * 3, 3);
                                if (this.b_Smoothing && !(iPixDisp == 0))
                                {
                                    byte[] tmppixel = new byte[12];
                                    Marshal.Copy(bmpI.Scan0 + IntPrt1 + 3, tmppixel, 0, 12);
                                    tmppixel[11] = (byte)Math.Round((tmppixel[11] + tmppixel[8]) / 2.0);
                                    tmppixel[10] = (byte)Math.Round((tmppixel[10] + tmppixel[7]) / 2.0);
                                    tmppixel[9] = (byte)Math.Round((tmppixel[9] + tmppixel[6]) / 2.0);
                                    tmppixel[2] = (byte)Math.Round((tmppixel[2] + tmppixel[5]) / 2.0);
                                    tmppixel[1] = (byte)Math.Round((tmppixel[1] + tmppixel[4]) / 2.0);
                                    tmppixel[0] = (byte)Math.Round((tmppixel[0] + tmppixel[3]) / 2.0);
                                    double Rstep, Bstep, Gstep;
                                    Rstep = (tmppixel[2] - tmppixel[11]) / (double)(iPixDisp + 1);
                                    Gstep = (tmppixel[1] - tmppixel[10]) / (double)(iPixDisp + 1);
                                    Bstep = (tmppixel[0] - tmppixel[9]) / (double)(iPixDisp + 1);
                                    int k;
                                    for (k = 0; k <= iPixDisp - 1; k++)
                                    {
                                        // Same far-to-near ramp as the anaglyph's left-shift pass,
                                        // written as whole pixels from column c leftwards.
                                        tmppixel[0] = (byte)Math.Round(tmppixel[9] + (iPixDisp - k) * Bstep);
                                        tmppixel[1] = (byte)Math.Round(tmppixel[10] + (iPixDisp - k) * Gstep);
                                        tmppixel[2] = (byte)Math.Round(tmppixel[11] + (iPixDisp - k) * Rstep);
                                        Marshal.Copy(tmppixel, 0, bmpC2.Scan0 + IntPrt1 + -k * 3, 3);
                                    }
                                }
                                IntPrt1 += 3;
                            }
                        }
                        // UnlockBits copies the 24-bit buffers back into the two 32-bit channel
                        // bitmaps.
                        DepthMap.UnlockBits(bmpD);
                        Image.UnlockBits(bmpI);
                        this.b_CH2.UnlockBits(bmpC2);
                        this.b_CH1.UnlockBits(bmpC1);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        
        /// <summary>
        /// Writes b_Anaglyph to FileName. The JpgQ quality (default 80) is applied only on the JPEG
        /// branch; other formats use Save's defaults. Returns false on any exception, including
        /// when no anaglyph has been generated yet.
        /// </summary>
        public bool SaveAnaglyph(string FileName, ImageFormat Format, int JpgQ = 80)
        {
            try
            {
                if (Format == ImageFormat.Jpeg)
                {
                    ImageCodecInfo ImageCodecInfo = GetEncoderInfo(ImageFormat.Jpeg);
                    EncoderParameters EncoderParameters = new EncoderParameters(1);
                    EncoderParameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)JpgQ);
                    this.b_Anaglyph.Save(FileName, ImageCodecInfo, EncoderParameters);
                }
                else
                {
                    this.b_Anaglyph.Save(FileName, Format);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        
        /// <summary>
        /// Always encodes JPEG, whatever the file name's extension, from a side-by-side image that
        /// is built fresh and disposed after saving. A null from Stereoscopic_SideBySide, as before
        /// any GenerateStereoscopic run, makes Save throw, so the method returns false.
        /// </summary>
        public bool SaveStereoscopic(string Filename, int Q = 80)
        {
            try
            {
                using (Bitmap bmpSbS = this.Stereoscopic_SideBySide)
                {
                    ImageCodecInfo ImageCodecInfo = GetEncoderInfo(ImageFormat.Jpeg);
                    EncoderParameters EncoderParameters = new EncoderParameters(1);
                    EncoderParameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)Q);
                    bmpSbS.Save(Filename, ImageCodecInfo, EncoderParameters);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        
        /// <summary>
        /// Searches the installed GDI+ encoders one by one for a matching format GUID. Returns null
        /// when none matches, in which case the later Save throws and the caller returns false.
        /// </summary>
        private static ImageCodecInfo GetEncoderInfo(ImageFormat format)
        {
            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
            int j;
            for (j = 0; j <= encoders.Length - 1; j++)
            {
                if (encoders[j].FormatID == format.Guid)
                {
                    return encoders[j];
                }
            }
            return null;
        }
        
        /// <summary>
        /// Returns the stored bitmap itself, so a caller that disposes it also disposes the
        /// generator's result. It is null before the first run.
        /// </summary>
        public Bitmap Anaglyph
        {
            get
            {
                return this.b_Anaglyph;
            }
        }
        
        /// <summary>
        /// With b_SwapRL off, the right view is b_CH1, which holds the right-shifted pixels.
        /// </summary>
        public Bitmap Stereoscopic_RightChannel
        {
            get
            {
                if (!this.b_SwapRL)
                {
                    return this.b_CH1;
                }
                else
                {
                    return this.b_CH2;
                }
            }
        }
        
        /// <summary>
        /// Mirror of the right-channel getter. Toggling SwapRightLeft after a run changes which
        /// stored bitmap each getter returns, without regenerating anything.
        /// </summary>
        public Bitmap Stereoscopic_LeftChannel
        {
            get
            {
                if (this.b_SwapRL)
                {
                    return this.b_CH1;
                }
                else
                {
                    return this.b_CH2;
                }
            }
        }
        
        /// <summary>
        /// Each call builds a new bitmap twice the left channel's width, with the left view at x =
        /// 0 and the right view from half the width; the caller owns it and must dispose it.
        /// Returns null on any exception, for example when no stereoscopic run has happened yet and
        /// the channels are null.
        /// </summary>
        public Bitmap Stereoscopic_SideBySide
        {
            get
            {
                try
                {
                    Bitmap R = this.Stereoscopic_RightChannel;
                    Bitmap L = this.Stereoscopic_LeftChannel;
                    Bitmap b = new Bitmap(L.Width * 2, L.Height);
                    using (Graphics g = Graphics.FromImage(b))
                    {
                        g.DrawImage(L, new Point(0, 0));
                        g.DrawImage(R, new Point((int)Math.Round(b.Width / 2.0), 0));
                    }
                    return b;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
        
        /// <summary>
        /// Not range-checked; see i_maxDisplacement for what large values do.
        /// </summary>
        public int MaxPixelDisplacement
        {
            get
            {
                return this.i_maxDisplacement;
            }
            set
            {
                this.i_maxDisplacement = value;
            }
        }
        
        public bool Smoothing
        {
            get
            {
                return this.b_Smoothing;
            }
            set
            {
                this.b_Smoothing = value;
            }
        }
        
        public bool SwapRightLeft
        {
            get
            {
                return this.b_SwapRL;
            }
            set
            {
                this.b_SwapRL = value;
            }
        }
        
        /// <summary>
        /// The generators read this property on every pixel, so changing it during a run affects
        /// the rest of that run.
        /// </summary>
        public bool InverseDepthMap
        {
            get
            {
                return this.b_InverseDepthMap;
            }
            set
            {
                this.b_InverseDepthMap = value;
            }
        }
    }
}
