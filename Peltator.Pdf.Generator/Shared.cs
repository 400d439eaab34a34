/*
 * Helpers shared by the modules: conversion between three-byte RGB arrays and PdfRgbColor, plus
 * string helpers for fitting text to a width and counting occurrences.
 */
using System;
using Xfinium.Pdf.Graphics;
using Xfinium.Pdf.Graphics.Text;
using System.Collections.Generic;
using Peltator.Pdf.Generator.Domain;

namespace Peltator.Pdf.Generator
{
    public static class Shared
    {
        /// <summary>
        /// Expects at least three bytes, in red, green, blue order.
        /// </summary>
        public static PdfRgbColor GetXFiniumColor(byte[] color)
        {
            return new PdfRgbColor(color[0], color[1], color[2]);
        }

        public static byte[] GetSystemColor(PdfRgbColor color)
        {
            return new[] { color.R, color.G, color.B };
        }

        /// <summary>
        /// Removes one trailing character at a time, measuring again after each removal, until the
        /// string is no wider than width.
        /// </summary>
        public static string CropStringToWidth(this string str, double width, PdfFont font)
        {
            double strWidth = PdfTextEngine.MeasureString(str, font).Width;
            while (strWidth > width)
            {
                str = str.Remove(str.Length - 1);
                strWidth = PdfTextEngine.MeasureString(str, font).Width;
            }
            return str;
        }

        /// <summary>
        /// Counts non-overlapping matches; for example, "aa" in "aaaa" gives 2.
        /// </summary>
        public static int CountStringOccurrence(this string text, string pattern)
        {
            // Loop through all instances of 'pattern' in 'text'.
            int count = 0;
            int i = 0;
            while ((i = text.IndexOf(pattern, i)) != -1)
            {
                i += pattern.Length;
                count++;
            }
            return count;
        }
    }
}
