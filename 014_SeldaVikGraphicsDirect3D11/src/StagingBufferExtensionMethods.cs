namespace SeldaVik.Graphics.Direct3D11
{
    using SharpDX;
    using SharpDX.Direct3D11;

    /// <summary>
    /// Useful methods to read directly data from a <see cref="StagingBuffer"/>
    /// </summary>
    public static class StagingBufferExtensionMethods
    {
        /// <summary>
        /// Applies the on read data.
        /// </summary>
        /// <param name="stagingBuffer">The staging buffer.</param>
        /// <param name="deviceContext">The device context.</param>
        /// <param name="dataStreamAction">The data stream action.</param>
        public static void ApplyOnReadData(this StagingBuffer stagingBuffer, DeviceContext deviceContext, System.Action<DataStream> dataStreamAction)
        {
            // The read stream is disposed as soon as the action returns, so the action must not
            // keep the DataStream or read from it afterwards.
            using (var stream = stagingBuffer.AcquireReadStream(deviceContext))
            {
                dataStreamAction(stream.DataStream);
            }
        }

        /// <summary>
        /// Reads the data.
        /// </summary>
        /// <typeparam name="T">The type of the data array.</typeparam>
        /// <param name="stagingBuffer">The staging buffer.</param>
        /// <param name="deviceContext">The device context.</param>
        /// <param name="data">The data.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="count">The count.</param>
        public static void ReadData<T>(this StagingBuffer stagingBuffer, DeviceContext deviceContext, T[] data, int offset, int count)
            where T : struct
        {
            // The stream is acquired and released on every call, so reading several ranges means
            // one map per call.
            using (var stream = stagingBuffer.AcquireReadStream(deviceContext))
            {
                // Reads count elements of T into data starting at index offset; data must hold at
                // least offset + count elements.
                stream.DataStream.ReadRange(data, offset, count);
            }
        }

        /// <summary>
        /// Reads the data.
        /// </summary>
        /// <typeparam name="T">The type of the data array.</typeparam>
        /// <param name="stagingBuffer">The staging buffer.</param>
        /// <param name="deviceContext">The device context.</param>
        /// <param name="data">The data.</param>
        public static void ReadData<T>(this StagingBuffer stagingBuffer, DeviceContext deviceContext, T[] data)
            where T : struct
        {
            // Fills the whole array, so data.Length elements of T must fit within the staging
            // buffer.
            stagingBuffer.ReadData(deviceContext, data, 0, data.Length);
        }

        /// <summary>
        /// Reads the data.
        /// </summary>
        /// <typeparam name="T">The type of the data array.</typeparam>
        /// <param name="stagingBuffer">The staging buffer.</param>
        /// <param name="deviceContext">The device context.</param>
        /// <returns>An array containing the data.</returns>
        public static T[] ReadData<T>(this StagingBuffer stagingBuffer, DeviceContext deviceContext)
            where T : struct
        {
            // Integer division drops any trailing bytes that do not fill a whole T, e.g. a 100
            // byte buffer read as 12 byte structs gives 8 elements.
            var result = new T[stagingBuffer.Size / Utilities.SizeOf<T>()];
            stagingBuffer.ReadData(deviceContext, result);
            return result;
        }
    }
}
