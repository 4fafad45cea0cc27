/*
 * Wraps the XNA graphics device, sprite batch, fonts, textures and 3D effect state for a game laid
 * out on a fixed 960x540 canvas, and adds a pausable clock, seeded random numbers, integer trig
 * helpers and key and gamepad naming. The constructor only creates the GraphicsDeviceManager.
 * InitScreen then captures the device, sprite batch and fonts, and only after that can
 * SetScreenResolution compute the letterbox bars and the sprite matrix, since both read the device
 * field. 2D drawing runs between SpriteDrawBegin and SpriteDrawEnd, with every position given in
 * canvas units, multiplied by 1000 here and scaled back down by the sprite matrix. 3D drawing
 * shares viewMatrix, projectionMatrix and the texture table with the sprite path.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace AkaneTheKunoichi {
    public class Canv{
                /// <summary>
                /// Seeded with 0, so the sequence repeats from run to run until SetRandSeed
                /// replaces the generator.
                /// </summary>
                Random rand = new Random(0);
        
        public const int MAX_FONT = 4;
        public const float PI = (float)3.1415926535897932384626433832795;
        public const int MaxX = 960; // default resolution
        public const int MaxY = 540;
        /// <summary>
        /// Half of MaxX and MaxY, the centre of the canvas.
        /// </summary>
        public const int MaxXH = 480;
        public const int MaxYH = 270;
        /// <summary>
        /// The safe-area bounds sit 10% in from each edge of the 960x540 canvas: 96 = 960/10 and 54
        /// = 540/10, with 864 and 486 as their mirror values.
        /// </summary>
        public const int MinXSafe = 96;
        public const int MaxXSafe = 864;
        public const int MinYSafe = 54;
        public const int MaxYSafe = 486;
        public const int CurrentTime_SCALE_FACTOR = 1;
        /// <summary>
        /// Bit flags for the flag argument of the sprite draw methods; both may be set together as
        /// 3.
        /// </summary>
        public const int DRAW_SPRITE_FLIP_HORIZONTAL = 1;
        public const int DRAW_SPRITE_FLIP_VERTICAL = 2;
        
        private MainPRG main_prg;
        public GraphicsDeviceManager graphics;
        private SpriteBatch spriteBatch;
        public Matrix spriteBatch_matrix;
        public object storage_state_obj;
        public StorageDevice storage_device;
        public bool isUsingBilinearFiltering;
        
        /// <summary>
        /// Filled by InitScreen from the content assets font01 through font04; Text, TextRight and
        /// TextWidth index it by id_font.
        /// </summary>
        SpriteFont[] font = new SpriteFont[MAX_FONT];
       
        /// <summary>
        /// Light vectors for DrawModel: an all-zero vector turns lighting off, and any other value
        /// is passed on as the light direction.
        /// </summary>
        public Vector3 default_light = new Vector3(0, 0, -1);
        public Vector3 no_light = new Vector3(0, 0, 0);
        Model[] model = new Model[50];
        /// <summary>
        /// Slots filled by LoadTexture and indexed by the sprite and 3D draw calls; a slot that was
        /// never loaded stays null.
        /// </summary>
        public Texture2D[] texture = new Texture2D[128];
        /// <summary>
        /// Quads made by the Create...RectVertexBuffer methods and drawn by the id overload of
        /// DrawRectVertexBuffer.
        /// </summary>
        public VertexBuffer[] vtx_buff = new VertexBuffer[50];
        private Vector2 Text_Pos = new Vector2();
        /// <summary>
        /// Default rotation origin, the top-left corner, used by Text, TextRight and the shorter
        /// DrawSpriteCropped overload.
        /// </summary>
        public Vector2 VectOrigin = new Vector2(0.0f, 0.0f);
        public GraphicsDevice device;
        public Effect effect;
        public bool ActivateKeyRelease;
        public bool Pause;
        /// <summary>
        /// PauseStartTime holds the clock value frozen while paused; CurrentTimeOffset accumulates
        /// all time spent paused and is subtracted from the tick count.
        /// </summary>
        public long PauseStartTime;
        public long CurrentTimeOffset;
        public Matrix viewMatrix;
        public Matrix projectionMatrix;
        /// <summary>
        /// Height of each bar above and below, or width of each side bar, in canvas units, set by
        /// SetScreenResolution_UpdateBlackMask; vp_offset_x and vp_offset_y hold the same bars
        /// converted to viewport pixels.
        /// </summary>
        public int top_black_mask;
        public int left_black_mask;
        public float vp_offset_x;
        public float vp_offset_y;

        /// <summary>
        /// Only builds the GraphicsDeviceManager; the device itself is not read until InitScreen.
        /// </summary>
        public Canv(MainPRG _main_prg) {
            main_prg = _main_prg;            
            ActivateKeyRelease = true;
            Pause = false;
            CurrentTimeOffset = 0;
            graphics = new GraphicsDeviceManager(_main_prg);
        }

        public VertexDeclaration texturedVertexDeclaration;

        /// <summary>
        /// Compares the canvas aspect (960/540, about 1.78) with the viewport's to decide whether
        /// bars go above and below or at the sides, and sets one pair of mask and offset values,
        /// leaving the other pair at zero.
        /// </summary>
        private void SetScreenResolution_UpdateBlackMask() {
            float vp_canvas_rate;
            float monitor_VS_FixedGameScreen_ratio;

            // resize the canvas respecting the aspect ratio

            float fixed_w = Canv.MaxX;
            float fixed_h = Canv.MaxY;
            vp_canvas_rate = fixed_w / fixed_h;

            float vp_w, vp_h;

            vp_w = device.Viewport.Width;
            vp_h = device.Viewport.Height;
            monitor_VS_FixedGameScreen_ratio = vp_w / vp_h;

            // this is to let the GFX more evident boundaries around the screen
            left_black_mask = 0;
            top_black_mask = 0;
            vp_offset_x = 0.0f;
            vp_offset_y = 0.0f;

            // Viewport narrower than the canvas: bars go above and below. For 1024x768 (ratio
            // 1.333), 960/1.333 = 720 canvas rows fit, so each bar is (720 - 540)/2 = 90 units and
            // vp_offset_y = 90 * 1024/960 = 96 px.
            if (vp_canvas_rate > monitor_VS_FixedGameScreen_ratio) {
                top_black_mask = (int)(fixed_w / monitor_VS_FixedGameScreen_ratio - fixed_h) / 2;
                vp_offset_y = top_black_mask * vp_w / fixed_w;
                return;
            }
            // Viewport wider: bars go at the sides. For 2560x1080 (ratio 2.370), 540 * 2.370 =
            // 1280, so each bar is (1280 - 960)/2 = 160 units and vp_offset_x = 160 * 1080/540 =
            // 320 px. The int cast truncates the difference before the division by 2.
            left_black_mask = (int)(fixed_h * monitor_VS_FixedGameScreen_ratio - fixed_w) / 2;
            vp_offset_x = left_black_mask * vp_h / fixed_h;

        }

        /// <summary>
        /// Applies the requested back buffer, then rebuilds the letterbox values, the sprite matrix
        /// and the 3D projection from the viewport actually obtained. Reads the device field, so
        /// InitScreen must have run first.
        /// </summary>
        public void SetScreenResolution(int w, int h, bool isFullscreen) {
            graphics.PreferredBackBufferWidth = w;
            graphics.PreferredBackBufferHeight = h;
            graphics.IsFullScreen = isFullscreen;
            graphics.PreferMultiSampling = true;
            graphics.SynchronizeWithVerticalRetrace = true;
            
            graphics.ApplyChanges();

            // just to check it...

            Viewport vp = graphics.GraphicsDevice.Viewport;

            // If the device did not accept the requested width, falls back to 1280x720 (16*80 by
            // 16*45) and applies the change again.
            if (vp.Width != w) {
                w = 16 * 80;
                h = 16 * 45;
                graphics.PreferredBackBufferWidth = w;
                graphics.PreferredBackBufferHeight = h;
                graphics.ApplyChanges();
            }

            SetScreenResolution_UpdateBlackMask();

            float sprite_k;

            // create matriz for the sprite...

            vp = device.Viewport;

            // Undoes the x1000 on positions and maps 960 units onto the viewport width, or 540
            // onto its height when the bars are at the sides. For a 1920 px viewport, k = 1920 /
            // 960000 = 0.002, so x = 480 becomes 480000 and lands at 960 px.
            sprite_k = Math.Min(((float)vp.Width) / Canv.MaxX, ((float)vp.Height) / Canv.MaxY) / 1000.0f;

            // Scale first, then translate: the bar offset is added in pixels after scaling, so it
            // is not itself multiplied by sprite_k. For 1024x768, k = 1.0667/1000, 540 units
            // become 576 px, and 96 + 576 + 96 = 768.
            Matrix m1 = Matrix.CreateScale(sprite_k, sprite_k, 1.0f);
            Matrix m2 = Matrix.CreateTranslation(vp_offset_x, vp_offset_y, 0.0f);
            Matrix.Multiply(ref m1, ref m2, out spriteBatch_matrix);

           

            viewMatrix = Matrix.Identity;
            // Vertical field of view of PiOver4/2 (22.5 degrees), aspect ratio from the full
            // viewport, and a depth range of 10 to 50000.
            projectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4 / 2.0f, device.Viewport.AspectRatio, 10.0f, 50000.0f);

        }

        /// <summary>
        /// Must run once the device exists and before SetScreenResolution or any drawing, since
        /// device, spriteBatch and the fonts are first set here.
        /// </summary>
        public void InitScreen() {

            device = graphics.GraphicsDevice;

            spriteBatch = new SpriteBatch(device);
            for (int i = 0; i < MAX_FONT; i++) {
                font[i] = main_prg.Content.Load<SpriteFont>("font0" + (i + 1));
            }
            texturedVertexDeclaration = VertexPositionTexture.VertexDeclaration;
        }

        /// <summary>
        /// Returns a value from 0 to Bound - 1 via Random.Next; Bound 0 gives 0 and a negative
        /// Bound throws.
        /// </summary>
        public int Rand(int Bound) {
            if (rand == null) return 0;
            return rand.Next(Bound);
        }

        /// <summary>
        /// Replaces the generator, so the same seed replays the same sequence of Rand results.
        /// </summary>
        public void SetRandSeed(int seed) {
            rand = new Random(seed);
        }

        /// <summary>
        /// Milliseconds from Environment.TickCount minus all accumulated pause time; while paused
        /// it returns the frozen value. Example: pausing when the clock reads 1000 and resuming at
        /// tick 4000 sets the offset to 3000, so the clock resumes at 1000 and the 3 seconds spent
        /// paused never show.
        /// </summary>
        public long CurrentTime() {
            if (!Pause)
                return (System.Environment.TickCount * CurrentTime_SCALE_FACTOR) - CurrentTimeOffset;
            return PauseStartTime;
        }

        /// <summary>
        /// Repeated calls are ignored, so the frozen value is the one from the first call. Pause is
        /// set only after reading the clock, because CurrentTime would otherwise return the stale
        /// PauseStartTime.
        /// </summary>
        public void ActivatePause() {
            if (Pause == true) return;
            PauseStartTime = CurrentTime();
            Pause = true;
        }
        public void DeActivatePause() {
            if (Pause == false) return;
            Pause = false;
            // Runs after clearing Pause, so CurrentTime() here is the raw tick minus the old
            // offset; adding that and subtracting PauseStartTime makes the very next reading equal
            // PauseStartTime.
            CurrentTimeOffset = CurrentTimeOffset + CurrentTime() - PauseStartTime;
        }

        /// <summary>
        /// Positions are in canvas units and multiplied by 1000 to match the sprite matrix, which
        /// scales them back down. The scale of 500 against that matrix draws the font at half its
        /// native size in canvas units. angle_deg turns the text about its top-left corner.
        /// </summary>
        public void Text(int id_font, string sText, float MainX, float MainY, int flag, Color c, int angle_deg) {

            Text_Pos.X = (int)(MainX*1000.0f);
            Text_Pos.Y = (int)(MainY*1000.0f);

            spriteBatch.DrawString(font[id_font], sText, Text_Pos, c, 
                
                MathHelper.ToRadians(angle_deg),

                VectOrigin, 

                500.0f,
                SpriteEffects.None, 0);

        }

        public void Text(int id_font, string sText, float MainX, float MainY, int flag, Color c) {
            Text(id_font, sText, MainX, MainY, flag, c, 0);
        }


        /// <summary>
        /// Rotating by PI about the top-left origin swings the text box to the left of and above
        /// the given point, and flipping both axes turns the glyphs upright again, so the string
        /// ends at MainX.
        /// </summary>
        public void TextRight(int id_font, string sText, float MainX, float MainY, int flag, Color c) {

            Text_Pos.X = (int)(MainX*1000.0f);
            Text_Pos.Y = (int)(MainY*1000.0f);

            spriteBatch.DrawString(font[id_font], sText, Text_Pos, c, PI, VectOrigin, 500.0f, SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically, 0);

        }

        /// <summary>
        /// Halves the measured width to match the 500/1000 scale used by Text, giving the width in
        /// canvas units.
        /// </summary>
        public int TextWidth(int id_font, string InText, int extra_spacing) {
            return (int)(font[id_font].MeasureString(InText).X / 2);
        }

        public void InitMathFunc() {
        }

        /// <summary>
        /// Returns -1, 0 or 1: 0 while the magnitude of k is below threshold, since the quotient is
        /// truncated toward zero first. Example: k = 2.5 with threshold 1 gives 2 and then 1; k =
        /// -0.9 gives 0.
        /// </summary>
        public int Threshold(float k, float threshold) {
            return Math.Sign((int)(k / threshold));
        }

        /// <summary>
        /// Cosine times 100, truncated, for whole degrees 0 to 359; any angle outside that range
        /// returns 0, so callers must normalise first. Example: Cos(60) = 50, Cos(180) = -100.
        /// </summary>
        public int Cos(int angle) {
            if ((angle >= 360) || (angle < 0)) return 0;
            return (int)(Math.Cos(angle * Math.PI / 180) * 100);
            
        }
        public int Sin(int angle) {
            if ((angle >= 360) || (angle < 0)) return 0;
            // Uses sin(a) = cos(a - 90), wrapping negatives back into range. Example: Sin(30) maps
            // to Cos(300) = 50.
            angle = angle - 90;
            if (angle < 0) angle += 360;
            return Cos(angle);
        }

        public float ToDegrees(float rad) {
            // 57.2958 approximates 180/pi, the degrees in one radian.
            return rad*57.2958f;
        }
        public float ToRadians(float degrees) {
            return degrees / 57.2958f;
        }

        public float Clamp(float k, float min, float max) {
            if (k < min) return min;
            if (k > max) return max;
            return k;
        }

        /// <summary>
        /// Integer curve for the first 45 degrees, with t = 100 * tan in 0..100. t = 0 gives 0, t =
        /// 50 gives 16270/602 = 27, and t = 100 gives 27420/602 = 45.
        /// </summary>
        private int aTan_FirstOctet(int t) {
            return (120 + 373 * t - t * t) / 602;
        }

        /// <summary>
        /// Returns a whole-degree angle 0..359 for the vector (c, s), measured toward positive s.
        /// Dividing the smaller magnitude by the larger keeps the input to aTan_FirstOctet within
        /// 0..100, and the later steps mirror it into the right octant and quadrant. Example: c =
        /// -1, s = -1 takes the else branch for 90 - 45 = 45, then 135, then 225. The axis cases
        /// return early; c = 0 with s = 0 gives 270.
        /// </summary>
        public int aTan(float c, float s) {
            if (c == 0) {
                if (s > 0) return 90;
                return 270;
            }
            if (s == 0) {
                if (c > 0) return 0;
                return 180;
            }
            float abs_s = Math.Abs(s);
            float abs_c = Math.Abs(c);
            int angle;
            if (abs_c > abs_s) {
                angle = aTan_FirstOctet((int)((100 * abs_s) / abs_c));
            } else {
                angle = 90 - aTan_FirstOctet((int)((100 * abs_c) / abs_s));
            }
            if (c < 0) angle = 180 - angle;
            // The angle != 0 check keeps a tiny negative s at 0 instead of 360.
            if ((s < 0) && (angle != 0)) angle = 360 - angle;
            return angle;
        }

        /// <summary>
        /// Integer square root by Newton iteration on i - 1, with each step rounded up. Example for
        /// 16: i becomes 15, then x goes 15, 8, 5, 4, 4 and stops at 4. Inputs 0, 1 and 2 return 1
        /// without iterating; negative input throws.
        /// </summary>
        public int Sqrt(long i) {
            if (i < 0) {
                throw new ArithmeticException();
            }
            if (i < 3) return 1;
            i--;
            long x1;
            long x0;

            x1 = i;
            x0 = 0;
            while (x1 != x0) {
                x0 = x1;
                x1 = (x0 + (i / x0) + 1) >> 1;
            }
            return (int)x1;
        }

        /// <summary>
        /// color_rgba packs red in the top byte and alpha in the lowest, so 0xFF0000FF is opaque
        /// red. Clears both colour and depth, with depth reset to 1.
        /// </summary>
        public void Clear3d(uint color_rgba) {
            
            ColorInit(ref Clear3d_color, color_rgba, 1, 1, 1, 1);

            device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer , Clear3d_color, 1.0f, 0);
        }

        public void LoadTexture(int id, string resource_name) {

            // The slot is cleared first, so if Load throws the slot stays null and sprite draws
            // using it are skipped.
            texture[id] = null;
            
            texture[id] = main_prg.Content.Load<Texture2D>(resource_name);
        }

        /// <summary>
        /// Scratch values overwritten by every sprite draw; the SpriteDraw_factor values persist
        /// until SetSpriteDrawFactor or SpriteDrawBegin changes them.
        /// </summary>
        Color Clear3d_color = new Color();
        Rectangle SpriteDraw_targetrect = new Rectangle(0,0,0,0);
        Rectangle SpriteDraw_sourcerect = new Rectangle(0, 0, 0, 0);
        Color SpriteDraw_color = new Color(255, 255, 255, 255);
        float SpriteDraw_factor_r = 1.0f;
        float SpriteDraw_factor_g = 1.0f;
        float SpriteDraw_factor_b = 1.0f;
        float SpriteDraw_factor_a = 1.0f;

        /// <summary>
        /// Opens a deferred batch with non-premultiplied alpha blending, point or linear clamped
        /// sampling according to isUsingBilinearFiltering, and the given transform. Resets the
        /// colour factors to 1, so factors set in an earlier batch do not carry over. Each call
        /// must be matched by SpriteDrawEnd before the next begin.
        /// </summary>
        public void SpriteDrawBegin(ref Matrix m) {

            BlendState b = new BlendState();
            b.ColorSourceBlend = Blend.SourceAlpha;
            b.ColorDestinationBlend = Blend.InverseSourceAlpha;
            b.ColorBlendFunction = BlendFunction.Add;
            b.AlphaSourceBlend = Blend.SourceAlpha;
            b.AlphaDestinationBlend = Blend.InverseSourceAlpha;
            b.AlphaBlendFunction = BlendFunction.Add;
            spriteBatch.Begin(SpriteSortMode.Deferred, b, isUsingBilinearFiltering ? SamplerState.LinearClamp : SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, null, m);
            SetSpriteDrawFactor(1.0f, 1.0f, 1.0f, 1.0f);
        }

        public void SpriteDrawBegin() {
            SpriteDrawBegin(ref spriteBatch_matrix);
        }

        public void SpriteDrawEnd() {
            spriteBatch.End();
        }

        /// <summary>
        /// Multipliers that ColorInit applies to each channel of later sprite draws; an alpha
        /// factor of 0.5 halves opacity.
        /// </summary>
        public void SetSpriteDrawFactor(float fact_r, float fact_g, float fact_b, float fact_a) {
            SpriteDraw_factor_r = fact_r;
            SpriteDraw_factor_g = fact_g;
            SpriteDraw_factor_b = fact_b;
            SpriteDraw_factor_a = fact_a;
        }

        /// <summary>
        /// Unpacks 0xRRGGBBAA and scales each channel by its factor, truncating to a byte. Example:
        /// a channel of 0xFF with factor 0.5 gives 127.
        /// </summary>
        public void ColorInit(ref Color c, uint color_rgba, float fact_r, float fact_g, float fact_b, float fact_a) {
            c.R = (byte)(fact_r * ((color_rgba & 0xff000000) >> 24));
            c.G = (byte)(fact_g * ((color_rgba & 0x00ff0000) >> 16));
            c.B = (byte)(fact_b * ((color_rgba & 0x0000ff00) >> 8));
            c.A = (byte)(fact_a * (color_rgba & 0x000000ff));
        }

        /// <summary>
        /// The target rectangle is in canvas units, multiplied by 1000 like text, so fractions
        /// below 0.001 are dropped and 12.3456 becomes 12345. A negative source_x means the whole
        /// texture. angle goes straight to SpriteBatch in radians, and v is the rotation origin in
        /// texture pixels. An unloaded texture slot draws nothing.
        /// </summary>
        public void DrawSpriteCropped(int id, float target_x, float target_y, float target_w, float target_h,
                                                int source_x, int source_y, int source_w, int source_h,
                                                uint color_rgba, float angle, int flag,ref Vector2 v) {

            if (texture[id] == null) return;

            SpriteDraw_targetrect.X = (int)(target_x * 1000);
            SpriteDraw_targetrect.Y = (int)(target_y * 1000);

            SpriteDraw_targetrect.Width = (int)(target_w * 1000);
            SpriteDraw_targetrect.Height = (int)(target_h * 1000);
            
            ColorInit(ref SpriteDraw_color, color_rgba, SpriteDraw_factor_r, SpriteDraw_factor_g, SpriteDraw_factor_b, SpriteDraw_factor_a);

            // No flip and no crop uses the simplest overload, which ignores angle and v.
            if ((flag == 0) && (source_x < 0)) {
                spriteBatch.Draw(texture[id], SpriteDraw_targetrect, SpriteDraw_color);
                return;
            }

            SpriteEffects spriteEffect = SpriteEffects.None;

            if ((flag & DRAW_SPRITE_FLIP_VERTICAL) != 0) {
                spriteEffect |= SpriteEffects.FlipVertically;
            }
            if ((flag & DRAW_SPRITE_FLIP_HORIZONTAL) != 0) {
                spriteEffect |= SpriteEffects.FlipHorizontally;
            }

            // No crop but a flip or rotation: a null source rectangle selects the whole texture.
            if (source_x < 0) {
                spriteBatch.Draw(texture[id], SpriteDraw_targetrect, null, SpriteDraw_color, angle, v, spriteEffect, 0);
                return;
            }

          
            SpriteDraw_sourcerect.X = source_x;
            SpriteDraw_sourcerect.Y = source_y;

            SpriteDraw_sourcerect.Width = source_w;
            SpriteDraw_sourcerect.Height = source_h;


            spriteBatch.Draw(texture[id],    SpriteDraw_targetrect, SpriteDraw_sourcerect, SpriteDraw_color, angle, v, spriteEffect, 0);
        }

        /// <summary>
        /// Uses VectOrigin, the top-left corner, as the rotation origin.
        /// </summary>
        public void DrawSpriteCropped(int id, float target_x, float target_y, float target_w, float target_h,
                                                int source_x, int source_y, int source_w, int source_h,
                                                uint color_rgba, float angle = 0, int flag = 0) {
            DrawSpriteCropped(id, target_x, target_y, target_w, target_h,
                                                source_x, source_y, source_w, source_h,
                                                color_rgba, angle, flag,ref VectOrigin);
        }

        /// <summary>
        /// Whole texture with no rotation; only the flip flags take effect.
        /// </summary>
        public void DrawSprite(int id, float x, float y, float width, float height, uint color_rgba, int flag = 0) {
            DrawSpriteCropped(id, x, y, width, height, -1, -1, -1, -1, color_rgba, 0.0f, flag);
        }

        public void DrawFlatSquare(float x, float y, float width, float height, uint color_rgba) {
            // Stretches the 8x8 region at (8, 8) of the base tile texture over the rectangle. If
            // that slot is not loaded, nothing is drawn.
            DrawSpriteCropped(MainPRG.id_base_tile, x, y, width, height, 8, 8, 8, 8, color_rgba, 0.0f, 0);
        }

        /// <summary>
        /// Pixel size of the loaded texture; unlike the draw methods, an empty slot throws here.
        /// </summary>
        public int GetSpriteHeight(int id) {
            return texture[id].Height;
        }

        public int GetSpriteWidth(int id) {
            return texture[id].Width;
        }


        /// <summary>
        /// Sets up the shared effect's Textured technique for the next DrawRectVertexBuffer. The
        /// world matrix scales, then rotates about Z by angle in radians, then translates, so
        /// rotation happens about the local origin. effect must be assigned before this runs.
        /// </summary>
        public void SetEffectParams(float x, float y, float z, float scale_x,float scale_y, float scale_z, float angle, int  id_texture, float alpha) {
            effect.CurrentTechnique = effect.Techniques["Textured"];
            effect.Parameters["xWorld"].SetValue(Matrix.CreateScale(scale_x, scale_y, scale_z) * Matrix.CreateRotationZ(angle) * Matrix.CreateTranslation(x, y, z));
            effect.Parameters["xView"].SetValue(viewMatrix);
            effect.Parameters["xProjection"].SetValue(projectionMatrix);
            effect.Parameters["xTexture"].SetValue(texture[id_texture]);            
            effect.Parameters["xAlpha"].SetValue(alpha);
        }

        /// <summary>
        /// Draws each mesh of a model with the Textured technique, overriding every mesh effect
        /// with one texture, one alpha and the shared view and projection. Meshes named SeeThru are
        /// skipped. Each mesh's bone transform is applied before worldMatrix, so parts keep their
        /// place within the model.
        /// </summary>
        public void DrawModel(int id_model, ref Matrix worldMatrix, int id_texture, ref Vector3 light, float alpha) {

            Model m = model[id_model];

            Matrix[] transforms = new Matrix[m.Bones.Count];
            m.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in m.Meshes) {

                if (mesh.Name.Equals("SeeThru")) continue;

                foreach (Effect e in mesh.Effects) {
                    e.CurrentTechnique = e.Techniques["Textured"];

                    // A zero vector such as no_light switches lighting off instead of passing a
                    // zero direction.
                    if (light.X == 0 && light.Y == 0 && light.Z == 0) {
                        e.Parameters["xEnableLighting"].SetValue(false);
                    } else {
                        e.Parameters["xEnableLighting"].SetValue(true);
                        e.Parameters["xLightDirection"].SetValue(light);
                    }
                    e.Parameters["xWorld"].SetValue(transforms[mesh.ParentBone.Index] * worldMatrix);
                    e.Parameters["xView"].SetValue(viewMatrix);
                    e.Parameters["xProjection"].SetValue(projectionMatrix);
                    e.Parameters["xTexture"].SetValue(texture[id_texture]);
                    e.Parameters["xAlpha"].SetValue(alpha);
                }
                mesh.Draw();

            }
        }


        public void DrawModel(int id_model, float x, float y, float z, int  id_texture, ref Vector3 light, float alpha) {
            Matrix m = Matrix.CreateTranslation(x, y, z);
            DrawModel(id_model, ref m, id_texture, ref light, alpha);
        }

        /// <summary>
        /// Expects the buffer to hold quads of four vertices each laid out as triangle strips; quad
        /// i starts at vertex 4*i and draws 2 triangles. Effect parameters must already be set, for
        /// example by SetEffectParams. A null buffer draws nothing.
        /// </summary>
        public void DrawRectVertexBuffer(ref VertexBuffer vb,int nRect) {
            if (vb == null) return;
            foreach (EffectPass pass in effect.CurrentTechnique.Passes) {
                pass.Apply();
                device.SetVertexBuffer(vb);
                for (int i = 0; i < nRect; i++) {
                    device.DrawPrimitives(PrimitiveType.TriangleStrip, i * 4, 2);
                }   
            }
        }

        public void DrawRectVertexBuffer(ref VertexBuffer vb, float x, float y, float z, float scale, float angle, int id_texture, float alpha, int nRect) {
            
            SetEffectParams(x, y, z, scale, scale, scale, angle, id_texture, alpha);
            DrawRectVertexBuffer(ref vb, nRect);
        }

        public void DrawRectVertexBuffer(int id, float x, float y, float z, float scale, float angle, int id_texture, float alpha) {
            DrawRectVertexBuffer(ref vtx_buff[id], x, y, z, scale, angle, id_texture, alpha, 1);
        }

        /// <summary>
        /// The order (x1,y1), (x1,y2), (x2,y1), (x2,y2) forms a two-triangle strip over the
        /// rectangle in the XY plane at depth z, with the texture stretched once across it.
        /// </summary>
        private VertexBuffer CreateXYRectVertexBuffer(int x1, int y1, int x2, int y2, int z) {
            VertexBuffer retval;
            List<VertexPositionTexture> vList = new List<VertexPositionTexture>();

            vList.Add(new VertexPositionTexture(new Vector3(x1, y1, z), new Vector2(0, 0)));
            vList.Add(new VertexPositionTexture(new Vector3(x1, y2, z), new Vector2(0, 1)));
            vList.Add(new VertexPositionTexture(new Vector3(x2, y1, z), new Vector2(1, 0)));
            vList.Add(new VertexPositionTexture(new Vector3(x2, y2, z), new Vector2(1, 1)));

            retval = new VertexBuffer(device, typeof(VertexPositionTexture), vList.Count, BufferUsage.WriteOnly);
            retval.SetData(vList.ToArray());
            return retval;
        }

        public void CreateXYRectVertexBuffer(int id, int x1, int y1, int x2, int y2, int z) {
            vtx_buff[id] = CreateXYRectVertexBuffer(x1, y1, x2, y2, z);
        }

        /// <summary>
        /// Same strip order as the XY version but lying flat in the XZ plane at height y, with
        /// explicit texture coordinates so any part of the texture can be mapped.
        /// </summary>
        private VertexBuffer CreateXZRectVertexBuffer(float x1, float z1, float x2, float z2, float y,float u1,float v1,float u2, float v2) {
            VertexBuffer retval;
            List<VertexPositionTexture> vList = new List<VertexPositionTexture>();

           


            vList.Add(new VertexPositionTexture(new Vector3(x1, y, z1), new Vector2(u1, v1)));
            vList.Add(new VertexPositionTexture(new Vector3(x1, y, z2), new Vector2(u1, v2)));
            vList.Add(new VertexPositionTexture(new Vector3(x2, y, z1), new Vector2(u2, v1)));
            vList.Add(new VertexPositionTexture(new Vector3(x2, y, z2), new Vector2(u2, v2)));

            retval = new VertexBuffer(device, typeof(VertexPositionTexture), vList.Count, BufferUsage.WriteOnly);
            retval.SetData(vList.ToArray());
            return retval;
        }

       

        public void CreateXZRectVertexBuffer(int id, float x1, float z1, float x2, float z2, float y, float u1, float v1, float u2, float v2) {
            vtx_buff[id] = CreateXZRectVertexBuffer(x1, z1, x2, z2, y, u1, v1, u2, v2);
        }


        /// <summary>
        /// The numeric ranges follow Keys enum values: 65-90 letters by name, 96-105 numpad digits,
        /// 48-57 top-row digits, 112-135 function keys F1 to F24. Example: 100 gives NumPad 4 and
        /// 113 gives F2. Keys not listed fall through to key_ followed by the number.
        /// </summary>
        public string Key2String(Keys key) {
            if (((int)key >= 65) && ((int)key <= 90)) return key.ToString();
            if (((int)key >= 96) && ((int)key <= 105)) return "NumPad " + ((int)key - 96);
            if (((int)key >= 48) && ((int)key <= 57)) return "D" + ((int)key - 48);
            if (((int)key >= 112) && ((int)key <= 135)) return "F" + ((int)key - 112 + 1);
            if (key == Keys.Space) return "Space";
            if (key == Keys.Back) return "BACK";
            if (key == Keys.Escape) return "Esc";
            if (key == Keys.Tab) return "Tab";
            if (key == Keys.Enter) return "Enter";
            if (key == Keys.Pause) return "Pause";
            if (key == Keys.PageUp) return "Page Up";
            if (key == Keys.PageDown) return "Page Down";
            if (key == Keys.End) return "End";
            if (key == Keys.Home) return "Home";
            if (key == Keys.Left) return "Left";
            if (key == Keys.Up) return "Up";
            if (key == Keys.Right) return "Right";
            if (key == Keys.Down) return "Down";
            if (key == Keys.Select) return "Select";
            if (key == Keys.Print) return "Print";
            if (key == Keys.Execute) return "Execute";
            if (key == Keys.PrintScreen) return "PrintScreen";
            if (key == Keys.Insert) return "Insert";
            if (key == Keys.Delete) return "Delete";
            if (key == Keys.Help) return "Help";
            if (key == Keys.Multiply) return "Multiply";
            if (key == Keys.Add) return "Add";
            if (key == Keys.Separator) return "Separator";
            if (key == Keys.Subtract) return "Subtract";
            if (key == Keys.Decimal) return "Decimal";
            if (key == Keys.Divide) return "Divide";
            if (key == Keys.NumLock) return "NumLock";
            if (key == Keys.Scroll) return "Scroll Lock";
            if (key == Keys.LeftShift) return "Left Shift";
            if (key == Keys.RightShift) return "Right Shift";
            if (key == Keys.LeftControl) return "Left Control";
            if (key == Keys.RightControl) return "Right Control";
            if (key == Keys.LeftAlt) return "Left Alt";
            if (key == Keys.RightAlt) return "Right Alt";
            if (key == Keys.OemPlus) return "+";
            if (key == Keys.OemComma) return ",";
            if (key == Keys.OemMinus) return "-";
            if (key == Keys.OemPeriod) return ".";            
            if (key == Keys.None) return "?????";
            return "key_ " + (int)key;
        }

        public string JoystickButtons2String(JoystickButtons jb, bool is360Pad) {
            // Non-360 pads label any value of 5 or more as a generic numbered button, so 5 reads
            // Button 1; lower values and all 360-pad values go through the named switch, and
            // unknown values give a dash.
            if ((!is360Pad) && ((int)jb >= 5)) return "Button " + ((int)jb - 4);
            switch (jb) {
                case JoystickButtons.DPadLeft: return "DPad Left";
                case JoystickButtons.DPadRight: return "DPad Right";
                case JoystickButtons.DPadUp: return "DPad Up";
                case JoystickButtons.DPadDown: return "DPad Down";
                case JoystickButtons.A: return "A";
                case JoystickButtons.B: return "B";
                case JoystickButtons.X: return "X";
                case JoystickButtons.Y: return "Y";
                case JoystickButtons.LS: return "LS";
                case JoystickButtons.RS: return "RS";
                case JoystickButtons.LT: return "LT";
                case JoystickButtons.RT: return "RT";
                case JoystickButtons.Start: return "Start";
                case JoystickButtons.None: return "?????";
            }
            return "-";
        }

        /// <summary>
        /// Reads one button from an already polled state; a disconnected pad or an unlisted value
        /// returns false. Triggers are analog and count as pressed only beyond half travel.
        /// </summary>
        public bool isJoystickButtonPressed(JoystickButtons jb, ref GamePadState g) {
            if (!g.IsConnected) return false;
            switch (jb) {
                case JoystickButtons.DPadLeft: 
                    return g.DPad.Left == ButtonState.Pressed;
                
                case JoystickButtons.DPadRight:
                    return g.DPad.Right == ButtonState.Pressed;
                
                case JoystickButtons.DPadUp:
                    return g.DPad.Up == ButtonState.Pressed;
                
                case JoystickButtons.DPadDown: 
                    return g.DPad.Down == ButtonState.Pressed;

                case JoystickButtons.A: 
                    return g.Buttons.A == ButtonState.Pressed;

                case JoystickButtons.B: 
                    return g.Buttons.B == ButtonState.Pressed;
                
                case JoystickButtons.X: 
                    return g.Buttons.X == ButtonState.Pressed;
                
                case JoystickButtons.Y: 
                    return g.Buttons.Y == ButtonState.Pressed;
                
                case JoystickButtons.LS: 
                    return g.Buttons.LeftShoulder == ButtonState.Pressed;
                
                case JoystickButtons.RS: 
                    return g.Buttons.RightShoulder == ButtonState.Pressed;
                
                case JoystickButtons.LT: 
                    return g.Triggers.Left > 0.5f;
                case JoystickButtons.RT: 
                    return g.Triggers.Right > 0.5f;
                case JoystickButtons.Start: 
                    return g.Buttons.Start == ButtonState.Pressed;
                
            }
            return false;
        }



    }
}
