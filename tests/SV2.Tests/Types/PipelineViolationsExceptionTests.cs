/*
 * Round-trips a PipelineViolationsException through GetObjectData and the protected
 * deserialization constructor. It then checks that the message and the single violation come back,
 * as read through ToResponseStatus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SV2.Types.Decoder;
using Xunit;

namespace SV2.Tests.Types
{
    public class PipelineViolationsExceptionTests
    {
        // Reaches the protected deserialization constructor, as a formatter would.
        private class Restored : PipelineViolationsException
        {
            public Restored(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            }
        }

        [Fact]
        public void DeserializedExceptionKeepsItsViolations()
        {
            var id = Guid.NewGuid();
            var thrown = new PipelineViolationsException(new[] { new PipelineViolation { Message = "rule", ModuleIDs = new List<Guid> { id } } });
            var info = new SerializationInfo(typeof(PipelineViolationsException), new FormatterConverter());
#pragma warning disable SYSLIB0051
            thrown.GetObjectData(info, new StreamingContext());
#pragma warning restore SYSLIB0051

            var restored = new Restored(info, new StreamingContext());

            Assert.Equal(thrown.Message, restored.Message);
            // The violation's Message is expected back as the error code, with the module ID
            // somewhere in the error text.
            var error = Assert.Single(restored.ToResponseStatus().Errors);
            Assert.Equal("rule", error.ErrorCode);
            Assert.Contains(id.ToString(), error.Message);
        }
    }
}
