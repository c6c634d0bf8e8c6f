/*
 * Enlarges bitmap images on WinForms buttons and centered picture boxes to match the screen DPI.
 * The entry point reads the scale once from the root control as horizontal DPI divided by 96, and
 * returns when that is about 1. Otherwise it walks the control tree recursively and replaces each
 * qualifying image with a resized copy. New sizes are truncated to whole pixels, and scales of 2
 * or more use nearest-neighbour sampling.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ScalingHelpers;

internal static class DpiScaling
{
    /// <summary>
    /// Images are replaced in place, so calling this twice on the same tree scales them twice; for
    /// example 16 px becomes 20 and then 25 at 1.25.
    /// </summary>
    public static void ScaleControlsForDpi(Control control)
    {
        // 获取DPI缩放比例
        var scaleFactor = GetDpiScale(control).Value;

        // 如果缩放比例为1，则不需要处理
        if (IsUnitScale(scaleFactor))
            return;

        // 递归处理所有控件
        ScaleControls(control.Controls, scaleFactor);
    }

    // 处理按钮类控件
    private static void ScaleButtonImage(ButtonBase buttonBase, float scaleFactor)
    {
        if (buttonBase.Image == null)
            return;

        buttonBase.Image = ScaleImage(buttonBase.Image, scaleFactor);
    }

    // 递归处理控件和子控件
    private static void ScaleControls(Control.ControlCollection controls, float scaleFactor)
    {
        // Each control is checked as a button or a picture box, and its children are always
        // visited either way.
        foreach (Control control in controls)
        {
            if (control is ButtonBase buttonBase)
            {
                ScaleButtonImage(buttonBase, scaleFactor);
            }
            else if (control is PictureBox pictureBox)
            {
                ScalePictureBoxImage(pictureBox, scaleFactor);
            }

            // 递归处理子控件
            ScaleControls(control.Controls, scaleFactor);
        }
    }

    // 处理PictureBox控件
    private static void ScalePictureBoxImage(PictureBox pictureBox, float scaleFactor)
    {
        if (pictureBox.Image == null)
            return;

        // 根据SizeMode决定如何处理图像
        // 固定大小的图标需要缩放
        if (pictureBox.SizeMode == PictureBoxSizeMode.CenterImage)
        {
            // Picture boxes in other size modes keep their original image.
            pictureBox.Image = ScaleImage(pictureBox.Image, scaleFactor);
        }
    }

    // 检查缩放比例是否约等于1.0
    private static bool IsUnitScale(float scaleFactor) => Math.Abs(scaleFactor - 1.0f) < 0.001;

    // 获取控件的DPI缩放比例
    private static Lazy<float> GetDpiScale(Control control)
    {
        var context = new DpiContext();
        context.control = control;
        // Lazy delays creating the Graphics object until Value is read, which the entry point does
        // immediately.
        return new Lazy<float>(context.ComputeDpiScale);
    }

    // 缩放图像
    private static Image ScaleImage(Image image, float scaleFactor)
    {
        // 计算新大小
        var newSize = ScaleSize(image.Size, scaleFactor);

        // 创建新图像
        var scaledImage = new Bitmap(newSize.Width, newSize.Height);
        using (var graphics = Graphics.FromImage(scaledImage))
        {
            // 设置高质量的插值模式
            var interpolationMode = InterpolationMode.HighQualityBicubic;

            // 对于高DPI但非常大的缩放，使用最近邻插值避免模糊
            if (scaleFactor >= 2.0f)
            {
                // For example, 192 DPI gives exactly 2.0 and takes this branch, while 144 DPI
                // gives 1.5 and stays bicubic.
                interpolationMode = InterpolationMode.NearestNeighbor;
            }

            graphics.InterpolationMode = interpolationMode;
            // The source is stretched into the truncated rectangle, so 15×15 at 1.5 becomes 22×22.
            graphics.DrawImage(image,
                new Rectangle(0, 0, newSize.Width, newSize.Height));
        }

        return scaledImage;
    }

    // 计算缩放后的尺寸
    private static Size ScaleSize(Size originalSize, float scaleFactor) =>
        new Size((int)(originalSize.Width * scaleFactor),
            (int)(originalSize.Height * scaleFactor));

#region Nested type: DpiContext

    private sealed class DpiContext
    {
        public Control control;

        internal float ComputeDpiScale()
        {
            using var g = control.CreateGraphics();
            // For example, 120 DPI gives 1.25; only DpiX is used, so a different vertical DPI is
            // ignored.
            return g.DpiX / 96.0f; // 标准DPI为96
        }
    }

#endregion
}
