/*
 * Declares two internal contracts: an indexed, disposable, resettable and cloneable byte store,
 * and a block transform that reports its input and output block sizes.
 */
using System;

internal interface IBitReader : IDisposable
{
	int GetCount();
	void TryReadByte(int index, out byte value);
	void SetByte(int index, ref byte value);
	void Reset();
	IBitReader Clone();
}

internal interface IBlockTransform
{
	int GetInputBlockSize();
	int GetOutputBlockSize();
	int TransformBlock(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset);
}
