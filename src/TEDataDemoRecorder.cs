/*
 * Demo recording modes, and whether a demo is local or streamed.
 */
using System.Security.Cryptography;
using UnityEngine;

using OPS.Obfuscator.Attribute;




public enum EDemoMode
{
    e_DemoOff,
    e_DemoRecord,
    e_DemoPlayBack,
    e_DemoEnded,
};

public enum EDemoStreaming
{
    e_DemoLocal,
    e_DemoStreaming,
};
