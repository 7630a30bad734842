using System;
using System.IO;
namespace App.Messaging {
internal sealed class PpmdEncoder : TransformBase {
private bool headerWritten;
private PpmdModel model;
private int modelOrder = 16;
private int memorySize = 64;
public PpmdEncoder(int modelOrder, int memorySize) {
this.modelOrder = modelOrder;
this.memorySize = memorySize;
bits = new BitBuffer();
state = 0;
totalBytes = 0L;
outputBuffer = new byte[MaxStoredBlock];
phase = 0;
blockIndex = 0;
Reset();
}
public override int Transform(byte[] dest, int offset, int count) {
try {
int current = state;
int header;
if(current == 1) {
if(!headerWritten) {
// The two-byte header holds order-1 in the low 4 bits and memory-1 in the bits above; with order
// 16 and memory 64 that is 15 | 63<<4 = 1023, written low byte first.
header = MaxStoredBlock & (modelOrder - 1 | memorySize - 1 << 4);
bits.WriteBits(header & 255, 8);
bits.WriteBits(header >> 8 & 255, 8);
}
if(model == null) {
model = new PpmdModel(modelOrder, memorySize);
if(!model.w(0L)) {
throw new CodedException(153, "Memory allocation for PPMd failed!");
}
}
PpmdModel.ModelContext endContext = new PpmdModel.ModelContext();
model.i(endContext, bits);
int flushed = CopyOutput(dest, offset, count);
state = 2;
// Clearing the flag lets a later finish pass write a fresh header before the end marker.
headerWritten = false;
return flushed;
}
if(current != 0 && current != 3) {
return 0;
}
if(current == 0) {
header = MaxStoredBlock & (modelOrder - 1 | memorySize - 1 << 4);
bits.WriteBits(header & 255, 8);
bits.WriteBits(header >> 8 & 255, 8);
model = new PpmdModel(modelOrder, memorySize);
if(!model.w(0L)) {
throw new CodedException(153, "Memory allocation for PPMd failed!");
}
state = 3;
}
headerWritten = true;
PpmdModel.ModelContext context = new PpmdModel.ModelContext((TransformBase)this);
int status = model.i(context, bits);
int copied = CopyOutput(dest, offset, count);
if(status == 1) {
state = 2;
}
return copied;
}
catch (System.Exception) {
throw new CodedException(101, "Error encoding data.");
}
}
}
}
