using System.Collections.Generic;

/// <summary>
/// The books offered to the reader, as the title data "bookCatalogueData" holds them.
/// </summary>
public class BookCatalogueData
{
    public IList<BookData> books;
}
