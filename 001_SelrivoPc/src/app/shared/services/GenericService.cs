/*
 * Holds message-box helpers and string splitters. MainWindow parses each web message with
 * SplitByTwoSeparators and then SplitByFirstSeparator. Each splitter cuts only at the first
 * occurrences of the separator and leaves the rest of the text whole.
 */
using System.Collections.Generic;
using System.Windows;
using Selrivo_Shared;

namespace Selrivo_Pc.app.shared.services;
public class GenericService
{
    public GenericService()
    {
        
    }
    public void ShowMessage(bool success, string message, string exception = "")
    {        
        // A non-empty exception text is appended on a new line; the title and icon follow success.
        if (!string.IsNullOrEmpty(exception))
        {
            message = $"{message}\n{exception}";
        }
        MessageBox.Show(message, $"{(success? "Éxito" : "Error")}", MessageBoxButton.OK, success? MessageBoxImage.Information : MessageBoxImage.Error);
    }
    public bool ShowMessageYesNo(string message)
    {
        MessageBoxResult result = MessageBox.Show(message, "Confirmación", MessageBoxButton.YesNo, MessageBoxImage.Question);
        return result == MessageBoxResult.Yes;
    }

    /// <summary>
    /// Example with '/': "users/get" gives ("users","get"), "users" gives ("users", defaultRight),
    /// and "a/b/c" gives ("a","b/c"). Null or empty input comes back unchanged as the left part.
    /// </summary>
    public (string, string) SplitByFirstSeparator(string input, char separator, string defaultRight = "")
    {
        if (string.IsNullOrEmpty(input))
        {
            return (input, defaultRight);
        }
        int separatorIndex = input.IndexOf(separator);
        if (separatorIndex == -1)
        {
            return (input, defaultRight);
        }
        string resultLeft = input.Substring(0, separatorIndex);
        string resultRight = input.Substring(separatorIndex + 1);
        return (resultLeft, resultRight);
    }
    /// <summary>
    /// Example with '&amp;': "a&amp;b&amp;c&amp;d" gives ("a","b","c&amp;d"), "a&amp;b" gives
    /// ("a","b",""), "abc" gives ("abc","",""), and null or empty input gives three empty strings.
    /// </summary>
    public (string, string, string) SplitByTwoSeparators(string input, char separator)
    {
        if (string.IsNullOrEmpty(input))
        {
            return (string.Empty, string.Empty, string.Empty);
        }
        // search first index of separator
        int firstSeparatorIndex = input.IndexOf(separator);
        if (firstSeparatorIndex == -1)
        {
            return (input, string.Empty, string.Empty);
        }
        // search next separator
        int secondSeparatorIndex = input.IndexOf(separator, firstSeparatorIndex + 1);
        if (secondSeparatorIndex == -1)
        {
            string part1 = input.Substring(0, firstSeparatorIndex);
            string part2 = input.Substring(firstSeparatorIndex + 1);
            return (part1, part2, string.Empty);
        }
        // SPlit if the values are empty
        string part1Final = input.Substring(0, firstSeparatorIndex);
        // Length of the text strictly between the two separators; it is 0 for "a&&c", which gives
        // an empty middle part.
        string part2Final = input.Substring(firstSeparatorIndex + 1, secondSeparatorIndex - firstSeparatorIndex - 1);
        string part3 = input.Substring(secondSeparatorIndex + 1);

        return (part1Final, part2Final, part3);
    }
    /// <summary>
    /// Splits left to right at up to maxSeparators separators and keeps the unsplit rest as the
    /// last item, so the list always has at least one entry. With ',' and 2, "a,b,c,d" gives
    /// ["a","b","c,d"]. Null input gives one empty string; input with maxSeparators below 1 comes
    /// back as one item.
    /// </summary>
    public static List<string> SplitBySeparator(string input, char separator, int maxSeparators)
    {
        List<string> resultList = [];
        if (string.IsNullOrEmpty(input) || maxSeparators < 1)
        {
            resultList.Add(input ?? string.Empty);
            return resultList;
        }

        int currentIndex = 0;
        for (int separatorsFound = 0; separatorsFound < maxSeparators; separatorsFound++)
        {
            int separatorPosition = input.IndexOf(separator, currentIndex);
            if (separatorPosition == -1)
            {
                break;
            }

            resultList.Add(input.Substring(currentIndex, separatorPosition - currentIndex));
            currentIndex = separatorPosition + 1;
        }
        resultList.Add(input.Substring(currentIndex));
        return resultList;
    }
}
