// Functions that come with ExpressionParserJS (loaded by AddInternalLibraries).

// Removes white space from both ends of a text.
function Trim(text)
{
    return String(text).trim();
}

// Joins the items of an array into one text, separated by separator.
function Join(items, separator)
{
    return items.join(separator);
}

// Makes an array of its arguments.
function array()
{
    return Array.prototype.slice.call(arguments);
}
