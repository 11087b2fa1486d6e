/*
 * Writes one fixed greeting line to the console.
 */
using System;

namespace SeldaVik.Nodes
{
    class MyGeneratedClass
    {

        static void main( string[] args )
        {
            Console.WriteLine( "Hello, the time is now: 12/9/2014 10:17:33 AM" );
        }
    }
}
