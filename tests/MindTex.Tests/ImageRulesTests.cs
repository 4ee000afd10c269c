/*
 * Checks that a 5 by 5 Gaussian kernel with sigma 1.5 sums to one, mirrors about its centre and
 * its diagonal, and falls off from the middle.
 */
using System;
using MindTexPro;
using Xunit;

namespace MindTex.Tests
{
    public class ImageRulesTests
    {
        [Fact]
        public void GaussianKernelIsSymmetricNormalisedAndPeaksInTheCentre()
        {
            double[,] k = ImageProcessing.GaussianKernel(5, 1.5);
            double sum = 0;
            foreach (double v in k) sum += v;
            Assert.Equal(1.0, sum, 9);
            // [0,1] and [4,3] mirror each other through the centre [2,2], while the next line
            // checks the transposed pair.
            Assert.Equal(k[0, 1], k[4, 3], 12);
            Assert.Equal(k[1, 0], k[0, 1], 12);
            Assert.True(k[2, 2] > k[1, 2] && k[1, 2] > k[0, 2]);
        }
    }
}
