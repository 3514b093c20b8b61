/*
 * Shared JsObject instances named after JavaScript's String, Number and Boolean, each created once
 * in static fields.
 */
using System;
using JSParser.JSObjects;

namespace JSParser.JsClassImplementations
{
    public static class JsImplementations
    {
        public static readonly JsObject String = new JsObject("String");
        public static readonly JsObject Number = new JsObject("Number");
        public static readonly JsObject Boolean = new JsObject("Boolean");
    }
}
