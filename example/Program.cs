using System;
using GarmeVan;

// Zips the text given as the first argument, prints its text form, unzips that and prints the
// text it gets back.
CManagedZip zip = new CManagedZip();
Array zipped = null;
string text = null;

zip.Zip(args[0], ref zipped);
string textForm = "GarmeVanZipData" + BitConverter.ToString((byte[])zipped);
Console.WriteLine(textForm);
zip.UnZip(textForm, ref text);
Console.WriteLine(text);
