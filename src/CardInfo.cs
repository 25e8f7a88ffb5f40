using System;
using System.Text.RegularExpressions;
using System.IO;
namespace RenlaNia
{
	/// <summary>
	/// Util class to determine card scheme and issuing bank.
	/// </summary>
	public class CardInfo
    {
        internal class CardDetails
        {
            internal string scheme;
            internal string issuer;
            internal string country;
            internal int cardLength;
            internal bool startDateRequired;
            internal int issueLength;
            internal bool cpassRequired;
            internal bool lidSupported;
            internal bool multiCurrencySupported;

            public CardDetails()
            {
            }
        }
        

		private string pathToBinFiles;
        private string cardNumber;
		private RenlaNia.CardInfo.CardDetails cardDetails = null;
		
		public CardInfo()
        {
		}

        public CardInfo(string pathToBinFiles)
        {
			this.setPathToBinFiles(pathToBinFiles);
		}

		public void setPathToBinFiles(string pathToBinFiles)
        {
			this.pathToBinFiles = pathToBinFiles;
		}

		public void setCardNumberFromDocument(RenlaNia.Document document)
        {
			this.setCardNumber(document.get("Request.Transaction.CardTxn.Card.pan"));
		}

		public void setCardNumber(string num)
        {
			// \d also matches non-ASCII Unicode digits. Those pass this check but fail the
			// conversion below.
			Regex expression = new Regex(@"^\d+$");
			Match m = expression.Match(num);
			if (!m.Success) 
            {
				throw new RenlaNia.Exceptions.CardInfoException("Card number must be numeric: Input parameter = "+num);
			}
			try
            {
				// Also throws for fewer than six digits (Substring out of range), so every stored
				// number has a numeric six-digit prefix, which the lookup uses as the bin.
				Convert.ToInt32(num.Substring(0,6));
			}
            catch (Exception) 
            {
				throw new RenlaNia.Exceptions.CardInfoException("Card number must be numeric: Input parameter = "+num);
			}
			cardNumber = num;
		}

		public bool locateCardDetails()
        {
			int pointer;
			try
            {
				pointer = this.locateBinPointer();
			} 
            catch (RenlaNia.Exceptions.CardInfoException e) 
            {
				// Exact type-name match: only BinNumberNotInRangeException maps to false. Any
				// other CardInfoException, including file errors, propagates.
				if (e.GetType().Name.Equals(typeof(RenlaNia.Exceptions.BinNumberNotInRangeException).Name)) 
                {
					return false;
				}
				throw e;
			}
			string detailsFile = pathToBinFiles+"CardInfo2.bin";
			FileInfo fileInfo = new FileInfo(detailsFile);
            
			StreamReader reader = fileInfo.OpenText();
			
			string line = null;
			// pointer is a 1-based line number in CardInfo2.bin: pointer 3 keeps the third line. A
			// pointer past the end of the file leaves line null.
			for (int i = 0; i < pointer; i++) 
            {
				// read up to ptr lines and drop
				line = reader.ReadLine();
			}
			reader.Close();
            char[] delimiter = { '\0' };
            // Splits on NUL into at most four fields: scheme, issuer, country, and a decimal flags
            // integer.
            string[] lineArray = line.Split(delimiter, 4);

            cardDetails  = new CardDetails();
            cardDetails.scheme = lineArray[0];
            cardDetails.issuer = lineArray[1];
            cardDetails.country = lineArray[2];
            // Worked example: info 0x130 gives cardLength 16 (bits 0-4), startDateRequired true
            // (bit 5), issueLength 0 (bits 6-7), cpassRequired true (bit 8), and lid and
            // multi-currency false.
            int info = int.Parse(lineArray[3]);
            cardDetails.cardLength = info & 0x01F;
            cardDetails.startDateRequired = ((info & 0x20) >> 5) == 1;
            cardDetails.issueLength = (info & 0xC0) >> 6;
            cardDetails.cpassRequired = ((info & 0x100) >> 8) == 1;
            cardDetails.lidSupported = ((info & 0x200) >> 9) == 1;
            cardDetails.multiCurrencySupported = ((info & 0x400) >> 10) == 1;

			return true;
		}

		/// <summary>
		/// Walks a binary search tree stored as 16-byte rows in CardInfo1.bin, starting at row 0,
		/// and returns the matched row's details pointer.
		/// </summary>
		private int locateBinPointer()
        {
			FileStream fileStream = null;
            
			string binFile = pathToBinFiles+"CardInfo1.bin";
			try 
            {
				fileStream = File.OpenRead(binFile);
			} 
			catch (IOException e) 
            {
				throw new RenlaNia.Exceptions.CardInfoException("IOException thrown: "+e.Message, e);
			}
            
			int ptrOffset = 0;
			bool match = false;
            byte[] data;
			BinData bindata = null;
			int cardBin = 0;
			try 
            {
				cardBin = Convert.ToInt32(cardNumber.Substring(0,6));
			} 
			catch (FormatException e) 
            {
				throw new RenlaNia.Exceptions.CardInfoException("Invalid card number", e);
			}

			// Continue searching through rows until a match is found
			while (!match) 
            {
				data = new byte[16];
				
				fileStream.Seek(ptrOffset,SeekOrigin.Begin);
				fileStream.Read(data, 0, 16);
                
				bindata=this.splitBinData(data);

				// A row covers binStart to binStart+length-1: range 400000 with length 5 matches
				// 400000 to 400004. Length is one byte, so a row spans at most 255 bins.
				int binStart = bindata.getRange();

				// Go through the number of bins in the range
				for (int i=0, I = bindata.getLength(); i < I; i++) 
                {
					int bin = binStart + i;
					if (bin == cardBin) 
                    {
						match=true;
					}
				}
				
				if (!match) 
                {
					int offset = this.getOffset(bindata);
					// A zero child offset marks a leaf. Reaching one without a match means the bin
					// is absent.
					if (offset == 0) 
                    {
						fileStream.Close();
						throw new RenlaNia.Exceptions.BinNumberNotInRangeException("Bin number not in range");
					}
					// Offsets count rows relative to the current row: an offset of 3 from byte 32
					// moves to byte 80.
					ptrOffset = ptrOffset+(offset*16);
				}
			}

			fileStream.Close();
			return bindata.getDetails();
		}
	
		/// <summary>
		/// Only called after the current row failed to match. A prefix at or above the range start
		/// therefore lies beyond the row and goes right; a smaller one goes left.
		/// </summary>
		private int getOffset(BinData binData)
        {
			int cardPrefix = Convert.ToInt32(cardNumber.Substring(0,6));
			int binStart = binData.getRange();
			if (cardPrefix >= binStart) 
            {
				return binData.getRight();
			}
            
			return binData.getLeft();
		}

		private BinData splitBinData(byte[] data)
        {
			BinData binData = new BinData();
			if (data.Length != 16) 
            {
				throw new RenlaNia.Exceptions.CardInfoException("Length of data read invalid");
			}
			binData.setRange(this.getInt(data,0,3));
			binData.setLength(this.getInt(data,3,1));
			binData.setLeft(this.getInt(data,4,4));
			binData.setRight(this.getInt(data,8,4));
			binData.setDetails(this.getInt(data,12,4));
			return binData;
		}
	
		/// <summary>
		/// Big-endian: bytes 01 02 give 258. A four-byte value whose top bit is set comes out
		/// negative, because the shift reaches the sign bit.
		/// </summary>
		private int getInt(byte[] data, int start, int size)
        {
			byte[] temp = new byte[size];
			
			for (int i = 0; i < size; i++) 
            {
				temp[i] = data[start+i];
			}

			int shift = 0;
			int val = 0;

			for (int i=(temp.Length)-1; i >= 0; i--) 
            {
                val += temp[i]<<shift;
				shift+=8;
			}
			return val;
		}

		/// <summary>
		/// True only after locateCardDetails has found a match. The getters below dereference
		/// cardDetails and need it set.
		/// </summary>
		internal bool isCardDetailsAvailable()
        {
			if (cardDetails != null) 
            {
				return true;
			}
			return false;
		}

		/// <summary>
		///     Retrieves the scheme for the card.
        ///     Requires a call to RenlaNia.CardInfo.locateCardDetails()
		/// </summary>
		/// <returns>The card scheme</returns>
		public string getScheme()
        {
			return cardDetails.scheme;
		}
		
		/// <summary>
		///	   Retrieves the card issuer.
        ///    Requires a call to RenlaNia.CardInfo.locateCardDetails()
		/// </summary>
		/// <returns>The card issuer</returns>
		public string getIssuer()
        {
			return cardDetails.issuer;
		}

		/// <summary>
		///	   Retrieves the card issuer country code.
        ///    Requires a call to RenlaNia.CardInfo.locateCardDetails()
		/// </summary>
		/// <returns>The card issuer country code</returns>
		public string getCountry()
        {
			return this.cardDetails.country;
		}

		/// <summary>
		///	   Retrieves the length of the card.
        ///    Requires a call to RenlaNia.CardInfo.locateCardDetails()
		/// </summary>
		/// <returns>The card length</returns>
		public int getCardLength()
        {
			return this.cardDetails.cardLength;
		}

		/// <summary>
		///	   Allows you to determine if a card start date is required for the card.
        ///    Requires a call to RenlaNia.CardInfo.locateCardDetails()
		/// </summary>
		/// <returns><c>true</c> if a card start date is required</returns>
		public bool isStartDateRequired()
        {
			return this.cardDetails.startDateRequired;
		}

		/// <summary>
		///	   Retrieves the card issue length.
        ///    Requires a call to RenlaNia.CardInfo.locateCardDetails()
		/// </summary>
		/// <returns>The card issue length</returns>
		public int getIssueLength()
        {
			return this.cardDetails.issueLength;
		}

		/// <summary>
		///	   Allows you to determine if the card's 'Local Issue Data' is supported for the card.
        ///    Requires a call to RenlaNia.CardInfo.locateCardDetails()
		/// </summary>
		/// <returns><c>true</c> is the card's 'Local Issue Data' is supported</returns>
		public bool isLidSupported()
        {
			return this.cardDetails.lidSupported;
		}

		/// <summary>
		///	   Allows you to determine if the card is a multi-currency card or not.
        ///    Requires a call to RenlaNia.CardInfo.locateCardDetails()
		/// </summary>
		/// <returns><c>true</c> is the card is a multi-currency card</returns>
		public bool isMultiCurrencySupported()
        {
			return this.cardDetails.multiCurrencySupported;
		}
	}
}
