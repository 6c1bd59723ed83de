using System;
using System.Collections.Generic;
using UnityEngine;


namespace Crosstales.TrueRandom
{
   #region Delegates and Events

   /// <summary>
   /// Delegate for start event when generating integers.
   /// </summary>
   /// <param name="id">Unique ID of the generation.</param>
   public delegate void GenerateIntegerStart(string id);

   /// <summary>
   /// Delegate for finished event when generating integers.
   /// </summary>
   /// <param name="result">Result of the generation.</param>
   /// <param name="id">Unique ID of the generation.</param>
   public delegate void GenerateIntegerFinished(List<int> result, string id);

   /// <summary>
   /// Delegate for start event when generating floats.
   /// </summary>
   /// <param name="id">Unique ID of the generation.</param>
   public delegate void GenerateFloatStart(string id);

   /// <summary>
   /// Delegate for finished event when generating floats.
   /// </summary>
   /// <param name="result">Result of the generation.</param>
   /// <param name="id">Unique ID of the generation.</param>
   public delegate void GenerateFloatFinished(List<float> result, string id);

   /// <summary>
   /// Delegate for start event when generating Strings.
   /// </summary>
   /// <param name="id">Unique ID of the generation.</param>
   public delegate void GenerateStringStart(string id);

   /// <summary>
   /// Delegate for finished event when generating Strings.
   /// </summary>
   /// <param name="result">Result of the generation.</param>
   /// <param name="id">Unique ID of the generation.</param>
   public delegate void GenerateStringFinished(List<string> result, string id);

   /// <summary>
   /// Delegate for start event when generating Vector2.
   /// </summary>
   /// <param name="id">Unique ID of the generation.</param>
   public delegate void GenerateVector2Start(string id);

   /// <summary>
   /// Delegate for finished event when generating Vector2.
   /// </summary>
   /// <param name="result">Result of the generation.</param>
   /// <param name="id">Unique ID of the generation.</param>
   public delegate void GenerateVector2Finished(List<Vector2> result, string id);

   /// <summary>
   /// Delegate for start event when generating Vector3.
   /// </summary>
   /// <param name="id">Unique ID of the generation.</param>
   public delegate void GenerateVector3Start(string id);

   /// <summary>
   /// Delegate for finished event when generating Vector3.
   /// </summary>
   /// <param name="result">Result of the generation.</param>
   /// <param name="id">Unique ID of the generation.</param>
   public delegate void GenerateVector3Finished(List<Vector3> result, string id);

   /// <summary>
   /// Delegate for start event when generating Vector4.
   /// </summary>
   /// <param name="id">Unique ID of the generation.</param>
   public delegate void GenerateVector4Start(string id);

   /// <summary>
   /// Delegate for finished event when generating Vector4.
   /// </summary>
   /// <param name="result">Result of the generation.</param>
   /// <param name="id">Unique ID of the generation.</param>
   public delegate void GenerateVector4Finished(List<Vector4> result, string id);

   /// <summary>
   /// Delegate for start event when generating Sequences.
   /// </summary>
   /// <param name="id">Unique ID of the generation.</param>
   public delegate void GenerateSequenceStart(string id);

   /// <summary>
   /// Delegate for finished event when generating Sequences.
   /// </summary>
   /// <param name="result">Result of the generation.</param>
   /// <param name="id">Unique ID of the generation.</param>
   public delegate void GenerateSequenceFinished(List<int> result, string id);

   /// <summary>
   /// Delegate for when a new quota value is received.
   /// </summary>
   /// <param name="quota">Current quota of the remote server.</param>
   public delegate void QuotaUpdate(int quota);

   #endregion
}
