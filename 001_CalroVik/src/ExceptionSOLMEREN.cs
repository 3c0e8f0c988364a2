/*
 * Exception type that carries only a message, passed to the base Exception.
 */
using System;

namespace SOLMEREN
{
    class ExceptionSOLMEREN : Exception
    {
      public  ExceptionSOLMEREN(string message) : base(message) { }
     
    }
}
