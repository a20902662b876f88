/*
 * Runs unattended sending of session folders and handles the main window's events. In Auto mode
 * each timer tick builds a processing list from the "ens*" subfolders of sessionFolder, picks one
 * session and hands it to SessionVerarbeitung. That method logs in, loads each pending PDF into
 * documents, sends it, and records the outcome both in the session's status XML and in the shared
 * allPdfs list. GetSendeFiles is the common filter: the PDFs in the folder minus those the status
 * file already records. Each processed session pushes autoLeaveTime three seconds ahead; once that
 * time has passed, CloseAutoMode shows a summary built from allPdfs, deletes those PDFs and closes
 * the window. The remaining handlers serve manual and validate mode: startup, closing,
 * drag-and-drop, login and the send buttons.
 */
namespace Client
{
	using Client.Businesslogic;
	using Client.Entities;
	using Client.Model;
	using Client.Properties;
	using CoreServiceNamesLib;
	using Microsoft.Win32;
	using Newtonsoft.Json;
	using Patagames.Pdf.Net.Controls.Wpf;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Threading;
	using System.Windows;

	public partial class MainWindow
	{
		#region Methods

		/// <summary>
		/// Liefert die Verarbeitungsliste.
		/// </summary>
		private List<AutoSession> GetBearbeitungsList()
		{
			// Only top-level folders whose name starts with "ens" count as sessions. Sorting by
			// path gives a stable scan order for logging and prompts; the order of the returned
			// list comes from the Prio/User sort at the end of the method.
			List<string> paths = Directory.GetDirectories(sessionFolder, "ens*", SearchOption.TopDirectoryOnly).OrderBy(f => f).ToList();
			List<AutoSession> sessions = new List<AutoSession>();

			foreach (string path in paths)
			{
				string folderName = Path.GetFileName(path);

				Parameter para = new Parameter();
				// When Auxlesen cannot read the parameters, the folder is only logged as an error.
				// It is neither queued nor removed, whatever its age.
				if (para.Auslesen(path))
				{
					AutoSession session = new AutoSession(para, path);

					bool ignoreSession = false;
					// With a status file, a finished session is ignored. An unfinished one with
					// pending PDFs asks the user whether to resume, and an unfinished one without
					// pending PDFs is marked finished. Without a status file, a folder with no
					// PDFs is ignored and a folder with PDFs is queued as a new session.
					if (File.Exists(session.Status.FullFilename))
					{
						session.Status.GetStatus();
						if (session.Status.Current == StatusXml.Status.abgearbeitet)
						{
							ignoreSession = true;
						}
						else
						{
							log.Info($"Im Ordner: {folderName} existiert die XML-Datei: Status. Momentaner Status: {session.Status.Current}.");
							List<string> sendeFiles = GetSendeFiles(session);
							if (sendeFiles.Count > 0)
							{
								// Answering No marks the session finished and logs every
								// still-pending PDF as cancelled by the user. These entries go
								// into the status file and into allPdfs, so they appear in the
								// final summary. Answering Yes queues the session, and
								// SessionVerarbeitung then sends only the PDFs not yet logged.
								if (MessageBoxResult.No == MessageBox.Show("Die Session:" + Environment.NewLine + Environment.NewLine + session.Name + Environment.NewLine + Environment.NewLine + "wurde beim letzten Versand nicht vollständig abgearbeitet." + Environment.NewLine + "Soll die Bearbeitung fortgesetzt werden?",
																"lorbeVel - Achtung!",
																MessageBoxButton.YesNo,
																MessageBoxImage.Exclamation))
								{
									ignoreSession = true;
									log.Info("Abarbeitung des Session-Ordners: " + folderName + " wurde durch Benutzer gestoppt.");
									session.Status.SetStatus(StatusXml.Status.abgearbeitet);
									int counterNew = 1;
									foreach (string pdfPath in sendeFiles)
									{
										session.Para.PdfToLoadFullname = pdfPath;
										string filename = Path.GetFileName(session.Para.PdfToLoadFullname);
										PdfStatus pdfStatus = new PdfStatus(counterNew, filename, session.Name);
										pdfStatus.SetPdfUnloadStatus(session.Para.PdfToLoadFullname, "Versand durch Benutzer abgebrochen.");
										session.Status.SetPdfLog(pdfStatus);
										allPdfs.Add(pdfStatus);
										counterNew++;
									}
								}
								else
								{
									log.Info("Abarbeitung des Session-Ordners: " + folderName + " wird fortgesetzt.");
								}
							}
							else
							{
								log.Info("Abarbeitung des Session-Ordners: " + folderName + " wurde gestoppt, da keine noch zu bearbeitetenden PDFs übrig.");
								ignoreSession = true;
								session.Status.SetStatus(StatusXml.Status.abgearbeitet);
							}
						}
					}
					else if (GetSendeFiles(session).Count == 0)
					{
						log.Info("Im Ordner: " + folderName + " existiert keine XML-Datei: Status.xml und es existieren keine zu verarbeitenden PDFs, Session wird ignoriert.");
						ignoreSession = true;
					}
					else
					{
						log.Info("Im Ordner: " + folderName + " existiert noch keine XML-Datei: Status.xml");
					}

					if (!ignoreSession)
					{
						// A queued session is removed instead of processed once its parameter
						// FileDate is more than six days old. For example, a parameter file dated
						// seven days ago is removed, while one dated five days ago is queued.
						if (para.FileDate.AddDays(6) < DateTime.Now)
						{
							session.Remove();
						}
						else
						{
							sessions.Add(session);
						}
					}
					else
					{
						// Ignored sessions stay on disk as history until the LetzteAenderung time
						// of their status is more than 90 days old; only then are they removed.
						if (session.Status.LetzteAenderung.AddDays(90) < DateTime.Now)
						{
							session.Remove();
						}
					}
				}
				else
				{
					log.Error("Ordner: " + folderName + " konnte aufgrund von fehlender Text-Datei: Parameter nicht zur Verarbeitungsliste hinzugefügt werden.");
				}
			}

			// The sort is ascending, so the smallest Prio value comes first, and sessions with
			// equal Prio are ordered by User. GlobalTimeEventHandler relies on the first element
			// being the highest-priority session.
			sessions = sessions.OrderBy(a => a.Para.Prio).ThenBy(a => a.Para.User).ToList();
			return sessions;
		}

		/// <summary>
		/// Returns the PDFs that still need sending: every top-level *.pdf in the session folder,
		/// sorted by path, minus each file whose full path the status XML already lists. Without a
		/// status file every PDF is pending. Example: the folder holds a.pdf, b.pdf and c.pdf and
		/// the status lists b.pdf, so the result is [a.pdf, c.pdf]. A status entry whose FileName
		/// is "Fehler" makes the result empty, so the session counts as having nothing left to
		/// send.
		/// </summary>
		private List<string> GetSendeFiles(AutoSession session)
		{
			List<string> fileList = Directory.GetFiles(session.Para.FolderPath, "*.pdf", SearchOption.TopDirectoryOnly).OrderBy(f => f).ToList();

			List<PdfStatus> statusFiles = null;
			if (File.Exists(session.Status.FullFilename))
			{
				statusFiles = session.Status.GetAllFiles();
			}

			if (statusFiles != null)
			{
				if (statusFiles.Find(p => p.FileName == "Fehler") != null)
				{
					log.Debug("Fehler in Xml-Datei ist aufegetreten, Session wird nicht behandelt.");
					fileList.Clear();
					return fileList;
				}

				foreach (PdfStatus p in statusFiles)
				{
					// List.Remove compares exact strings. A status entry counts only if its
					// Fullname is written exactly as Directory.GetFiles returns the path;
					// otherwise the file stays pending and the entry is logged as no longer
					// present in the folder.
					if (fileList.Remove(p.Fullname))
					{
						log.Info("Pdf in XML: " + p.Fullname + " wurde von der Liste der zu verarbeiteten Dokumente entfernt.");
					}
					else
					{
						log.Info("Pdf in XML: " + p.Fullname + " nicht mehr in Ordner als Dokument gefunden.");
					}
				}
			}

			return fileList;
		}

		/// <summary>
		/// Processes one session end to end. It applies the session's color, duplex and BZL
		/// settings, makes sure the status file exists, marks the session as in progress and logs
		/// in through Anmeldung. It then sends each pending PDF in turn, writing one PdfStatus per
		/// PDF to the status file and to allPdfs. The session is marked finished on both the
		/// login-success and login-cancel paths. Only a failure to create the status file returns
		/// early, before anything is sent or marked.
		/// </summary>
		private void SessionVerarbeitung(AutoSession session)
		{
			bool cancelSession = false;
			log.Info("Beginne Verarbeitung der Session: " + session.Name + ".");

			if (session.Para.User == null)
			{
				log.Info("User: Parameter User nicht übergeben.");
			}
			else
			{
				log.Info("User: " + session.Para.User );
			}
			log.Info($"Prio: {session.Para.Prio}");
			log.Info($"Color: {session.Para.Color}");
			log.Info($"Duplex: {session.Para.Duplex}");
			log.Info("BZL DE: " + session.Para.BzlDe);
			log.Info("BZL XQ: " + session.Para.BzlXq);

			// Color and duplex come from the parameter file and are locked. Window_Closing checks
			// these locks before storing the values as user defaults.
			Arguments.SetColor(session.Para.Color);
			Arguments.LockColor();
			Arguments.SetDuplex(session.Para.Duplex);
			Arguments.LockDuplex();

			// The fields hold the session's BZL values so that each document in the loop below can
			// pick one by its destination country.
			currentBzlDe = session.Para.BzlDe;
			currentBzlXq = session.Para.BzlXq;

			string pzaId = session.Para.PzaId;
			string pzaAz = session.Para.PzaAz;
			string pzaSender = session.Para.PzaSender;
			string pzaOptions = session.Para.PzaOptions;

			if (!File.Exists(session.Status.FullFilename))
			{
				if (session.Status.CreatXML())
				{
					log.Info("Status-Datei wurde erzeugt.");
				}
				else
				{
					log.Error("Status-Datei konnte nicht erzeugt werden. Session wird nicht verarbeitet.");
					return;
				}
			}
			// While the status reads as in progress, an interrupted run is found again by
			// GetBearbeitungsList on a later tick, which offers to resume it.
			session.Status.SetStatus(StatusXml.Status.inArbeit);
			session.Status.SetParaUser(session.Para.User);

			// The pending list is taken once, before sending starts. PDFs added to the folder
			// during the run are not part of this pass.
			List<string> filesToLoad = GetSendeFiles(session);
			// multiFileSessionSent makes CloseAutoMode show the summary under the "ifErrors"
			// setting even when every PDF was sent.
			if (filesToLoad.Count() > 1)
			{
				multiFileSessionSent = true;
			}
			if (Anmeldung(session))
			{
				addressAdjustment.setAreasAndExtraOptions("Adresskorrektur inaktiv");
				addressAdjustment.setGlobalAreas(outputAreas);

				// The credentials in effect after Anmeldung are copied here so the reconnect loops
				// below can log in again without asking the user.
				string currentUsername = currentlorbeVelUser;
				string currentPassword = currentlorbeVelPassword;

				// Save the currently used user that has been set corresponding to the parameter file.
				session.Status.SetUsedUser(session.Para.User);

				Stopwatch stopwatch = new Stopwatch();
				stopwatch.Start();
				countSessionFiles = filesToLoad.Count();
				int counter = 0;

				log.Info("_______________Versenden der Dateien wird gestartet.________________");
				foreach (string pdfFilename in filesToLoad)
				{
					session.Para.PdfToLoadFullname = pdfFilename;
					string filename = Path.GetFileName(session.Para.PdfToLoadFullname);
					// counter starts at 0 in this loop and advances only when the outer try
					// reaches its end.
					PdfStatus pdfStatus = new PdfStatus(counter, filename, session.Name);
					try
					{
						ClearDocumentList();
						try
						{
							Pdf pdf = PdfOpen(session.Para.PdfToLoadFullname, false);
							if (pdf != null)
							{
								PdfProcess(pdf);
								Businesslogic.Document doc = DocumentCreate(pdf);
								if (doc != null)
								{
									// A sidecar file named "<pdf>.json" replaces address
									// extraction. Its DocumentMetaData addresses are set on the
									// document as given. Any ErrorMessages in it abort this PDF
									// through the ArgumentException caught below, whose message
									// becomes the unload reason; for example, errors "A" and "B"
									// produce the message ",A,B".
									if (File.Exists(session.Para.PdfToLoadFullname + ".json"))
									{
										doc.Flags.SetAddressIsOptimized(false, true);
										
										string rawMetaData;
										using (var r = new StreamReader(session.Para.PdfToLoadFullname + ".json"))
										{
											rawMetaData = r.ReadToEnd();
										}

										DocumentMetaData metaData = JsonConvert.DeserializeObject<DocumentMetaData>(rawMetaData);

										if (metaData.ErrorMessages.Count > 0)
										{
											string errorMessage = "";
											metaData.ErrorMessages.ForEach(item => errorMessage += "," + item.Message);
											doc.ErrorMessages = metaData.ErrorMessages;
											throw new ArgumentException(errorMessage);
										}
										else
										{
											doc.SetAddresses(metaData.PostalAddress, metaData.PostalSender);
										}
									}
									else
									{
										doc.ExtractAddress();
									}
									// A document whose country code is "DE" gets the DE BZL. Every
									// other code, including a missing one, gets the XQ BZL.
									if (doc.CountryIso2 == "DE")
									{
										doc.SetBzl(currentBzlDe);
									}
									else
									{
										doc.SetBzl(currentBzlXq);
									}
									doc.SetPza(pzaId, pzaAz, pzaSender, pzaOptions);
									doc.ValidatePdf();
									// DocumentProcess runs only when AddSessionProcessSteps added
									// at least one step. Otherwise the document is sent as loaded.
									if (AddSessionProcessSteps(doc, session.Para))
									{
										DocumentProcess(doc);
									}
								}
							}
						}
						catch (ArgumentException e)
						{
							log.Error("Fehler beim Senden der Pdf-Files.", e);
							pdfStatus.SetPdfUnloadStatus(session.Para.PdfToLoadFullname, e.Message);
						}
						catch (Exception e)
						{
							log.Error("Fehler beim Laden der Pdf-Datei " + filename + ".", e);
						}

						if (documents.Count > 0)
						{
							SendDocuments();

							// Try an automatic reconnect in case the connection was lost - once after each time the connection was lost.
							if (!coreServiceLoggedIn)
							{
								for (int i = 0; i < 3; ++i)
								{
									Thread.Sleep(1000);
									LoginToCoreSystem(new Credentials { Username = currentUsername, Password = currentPassword }, true);
									if (coreServiceLoggedIn)
									{
										log.Info($"Automatische Verbindungswiederherstellung erfolgreich für User {currentlorbeVelUser}.");
										break;
									}
								}

								cancelSession = false;
								while (!cancelSession && !coreServiceLoggedIn)
								{
									if (MessageBoxResult.Yes == MessageBox.Show("Die Verbindung zum lorbeVel Core-System ist unterbrochen." + Environment.NewLine +
																				"Die automatische Wiederherstellung hat nicht funktioniert." + Environment.NewLine + Environment.NewLine +
																				"Soll weiter versucht werden die Verbindung für die aktuelle Session:" + Environment.NewLine + Environment.NewLine + session.Name + Environment.NewLine + Environment.NewLine + "wieder herzustellen?" + Environment.NewLine + Environment.NewLine +
																				"(Bei Nein wird die Session abgebrochen, nicht verarbeitete Dokumente werden nicht versandt!)",
																				"lorbeVel - WARNUNG",
																				MessageBoxButton.YesNo,
																				MessageBoxImage.Exclamation))
									{
										for (int i = 0; i < 3; ++i)
										{
											Thread.Sleep(1000);
											LoginToCoreSystem(new Credentials { Username = currentUsername, Password = currentPassword }, true);
											if (coreServiceLoggedIn)
											{
												log.Info($"Verbindungswiederherstellung nach Information an Benutzer erfolgreich für User {currentlorbeVelUser}.");
												break;
											}
										}
									}
									else
									{
										cancelSession = true;
									}
								}

								if (!cancelSession && coreServiceLoggedIn)
								{
									SendDocuments();
								}
							}

							// Each document's result is stored on this PDF's status together with
							// the pdfFiles entry whose Id matches the document's PdfId.
							foreach (Businesslogic.Document doc in documents)
							{
								pdfStatus.SetPdfLoadStatus(doc, pdfFiles.Find(p => p.Id == doc.PdfId));
							}
						} // if (documents.Count > 0)
						else
						{
							log.Error("Die Datei " + filename + " konnte nicht geladen werden.");
							pdfStatus.SetPdfUnloadStatus(session.Para.PdfToLoadFullname, "Dokument konnte nicht erfolgreich geladen werden.");
						}
						counter++;
					}
					catch (Exception e)
					{
						log.Error("Fehler beim Senden der Pdf-Files.", e);
						pdfStatus.SetPdfUnloadStatus(session.Para.PdfToLoadFullname, "Fehler beim Versand aufgetreten.");
					}
					// The status file is updated after every PDF, so an interrupted run leaves a
					// record of which files were already handled.
					session.Status.SetPdfLog(pdfStatus);
					allPdfs.Add(pdfStatus);

					stopwatch.Stop();

					if (cancelSession)
					{
						break; // Mittels Abbruchzustand wird Abarbeitung der Dokumente innerhalb der Session gestoppt.
					}
				} // END foreach

				if (cancelSession)
				{
					log.Info("Session " + session.Name + " durch Benutzer abgebrochen nach Verbindungsverlust.");
					// The pending list is recomputed here so that only PDFs still unrecorded after
					// the cancel are logged as aborted by the user after connection loss.
					foreach (string pdfFilename in GetSendeFiles(session))
					{
						session.Para.PdfToLoadFullname = pdfFilename;
						PdfStatus pdfStatus = new PdfStatus(counter, Path.GetFileName(pdfFilename), session.Name);
						pdfStatus.SetPdfUnloadStatus(pdfFilename, "Abbruch durch Benutzer (nach Verbindungsverlust).");
						session.Status.SetPdfLog(pdfStatus);
						allPdfs.Add(pdfStatus);
					}
				}

				// Compares the number of files the run started with against the entries in
				// pdfFiles. For example, 5 files with 3 entries logs 2 documents as not sent.
				if (filesToLoad.Count() != pdfFiles.Count)
				{
					int difference = filesToLoad.Count() - pdfFiles.Count;
					log.Info($"Nicht alle Pdfs konnten geladen und versandt werden. Es wurden {difference} Dokumente nicht versandt.");
				}

				session.Status.SetStatus(StatusXml.Status.abgearbeitet);
			} // if(Anmeldung(session))
			else
			{
				log.Info("Session: " + session.Name + " wird aufgrund eines Anmeldungsabbruch nicht verarbeitet.");
				session.Status.SetStatus(StatusXml.Status.abgearbeitet);
				int counter = 1;
				foreach (string pdfFilename in filesToLoad)
				{
					session.Para.PdfToLoadFullname = pdfFilename;
					string filename = Path.GetFileName(session.Para.PdfToLoadFullname);
					PdfStatus pdfStatus = new PdfStatus(counter, filename, session.Name);
					pdfStatus.SetPdfUnloadStatus(session.Para.PdfToLoadFullname, "Abbruch durch Benutzer während Anmeldung.");
					session.Status.SetPdfLog(pdfStatus);
					allPdfs.Add(pdfStatus);
					counter++;
				}
			}
			// Documents are removed on both login paths, so the next session starts with an empty
			// document list.
			DocumentRemoveAll();
			log.Debug($"Pdfs in pdfFiles: {pdfFiles.Count}");
			log.Debug($"Pdfs in Documents: {documents.Count}");
		}

		/// <summary>
		/// Process steps from the hot-folder keys of parameter.txt (moveH/moveV, overlay/overlayPages,
		/// addressAdjustment/coverSheet, written by HotFolderWindow); true if a step was added.
		/// </summary>
		private bool AddSessionProcessSteps(Businesslogic.Document doc, Parameter para)
		{
			bool added = false;
			if (para.MoveH != 0 || para.MoveV != 0)
			{
				// The content move applies only to page 1, using the horizontal and vertical
				// offsets from the parameters.
				doc.AddOrUpdateProcessStep(Businesslogic.Document.ProcessStepId.MoveContent, new Businesslogic.Document.MoveContentParameters { HorizontalOffset = para.MoveH, VertialOffset = para.MoveV, Pages = new List<int> { 1 }, AllPages = false });
				added = true;
			}
			// The overlay step is added only when OverlayLoad returns true. Its content is then
			// read from the overlayPdf field.
			if (para.Overlay != null && OverlayLoad(para.Overlay))
			{
				doc.AddOrUpdateProcessStep(Businesslogic.Document.ProcessStepId.Overlay, new Businesslogic.Document.OverlayParameters { OverlayContent = overlayPdf.GetContent(), AllPages = para.OverlayAllPages });
				added = true;
			}
			// Sets the shared addressAdjustment state and addressAdjustmentSelected, and these
			// persist for the remaining documents. SessionVerarbeitung resets the areas to
			// inactive at the start of each session.
			if (para.AddressAdjustment != null && doc.OptimizeAddressPossible())
			{
				addressAdjustment.setAreasAndExtraOptions(para.AddressAdjustment);
				if (para.CoverSheet.HasValue)
				{
					addressAdjustment.SetExtraOptionCoverSheet(para.CoverSheet.Value);
				}
				addressAdjustmentSelected = para.AddressAdjustment;
				AddressAdjustmentUpdateProcessing(doc);
				added = true;
			}
			return added;
		}

		#endregion Methods

		#region Eventhandling

		/// <summary>
		/// The timer is stopped while a tick runs, so a long session or a modal dialog cannot start
		/// a second tick, and it is started again at the end. In Auto mode one session is processed
		/// per tick. Session choice example: with [Prio 1 by another user, Prio 2 by the current
		/// user], the other user's session runs; with both at Prio 1, the current user's session
		/// runs.
		/// </summary>
		private void GlobalTimeEventHandler(Object sender, EventArgs e)
		{
			globalTimer.Stop();

			switch (Arguments.Modus)
			{
				case Argument.Workflow.Auto:
					{
						log.Info("Sessionabarbeitung beginnt.");
						bool cancel = false;

						List<AutoSession> bearbeitungsList = GetBearbeitungsList();
						countVerarbeitungsliste = bearbeitungsList.Count;
						AutoSession actSession = null;

						if (countVerarbeitungsliste > 0)
						{
							// First: Look for current user session with highest prio
							actSession = bearbeitungsList.Find(v => v.Para.User == currentlorbeVelUser);
							// Else: use first element. (This has the highest prio.)
							actSession = actSession ?? bearbeitungsList.FirstOrDefault();
							// If difference between nonuser first session priority is smaller than that with current user, use this session!
							if (actSession.Para.Prio != bearbeitungsList.FirstOrDefault().Para.Prio)
							{
								actSession = bearbeitungsList.FirstOrDefault();
							}
						}

						if (actSession != null)
						{
							SessionVerarbeitung(actSession);
							autoLeaveTime = DateTime.Now.AddSeconds(3);
						}

						// Closing happens only once autoLeaveTime has passed. Each processed
						// session sets it three seconds ahead, so ticks that find work keep the
						// loop running.
						if (DateTime.Now >= autoLeaveTime || cancel)
						{
							if (cancel)
							{
								log.Error("Fehler ist aufgetreten. Beenden der Sessionverarbeitung wurde eingeleitet");
							}
							else
							{
								log.Info("Timer ist abgelaufen. Beenden der Sessionverarbeitung wurde eingeleitet.");
							}

							CloseAutoMode();
						}
						else
						{
							log.Info("Session-Abarbeitung wird neugestartet.");
						}

						break;
					}

				case Argument.Workflow.HotFolder:
					{
						// Hot-folder mode shows its own dialog modally and closes the main window
						// once that dialog returns.
						HotFolderWindow hotFolderWindow = new HotFolderWindow(LoadBranding());
						hotFolderWindow.ShowDialog();
						Close();


						break;
					}
			}

			globalTimer.Start();
		}


		/// <summary>
		/// Perfoms client shutdown in Auto mode after a certain timeout.
		/// </summary>
		private void CloseAutoMode()
		{
			// Removes the check file and the session-folder lock, shows a summary according to the
			// VersandStatus setting, then deletes the listed PDFs and closes the window. With
			// "ifErrors" the summary appears only after a multi-file session or when some PDF was
			// not sent. Any other value shows it whenever allPdfs has entries. If allPdfs is null,
			// an empty summary window is shown instead.
			log.Info("Der Versand der Dokumente wurde eingestellt.");

			if (File.Exists(Path.Combine(sessionFolder, pruefDateiName)))
			{
				try
				{
					// A failed delete of the check file is logged at debug level only and does not
					// stop the shutdown.
					File.Delete(Path.Combine(sessionFolder, pruefDateiName));
				}
				catch (Exception e)
				{
					log.Debug("Fehler beim Löschen der pruefDatei.", e);
				}
			}

			RemoveLockFromSessionFolder();

			if (allPdfs != null)
			{
				OutputWindow.Properties windowProperties = new OutputWindow.Properties
				{
					Title = "Versand-Abschluss",
					Info0 = $"Es wurden {erfolgSent} Serienbrief-Pdfs versandt.",
					Info1 = "Die folgenden Dateien wurden versandt:",
					Info2 = "Die folgenden Dateien konnten nicht versandt werden:",
					pdfsList = allPdfs
				};

				bool showOutputWindow = false;
				switch (Settings.Default.VersandStatus)
				{
					case "ifErrors":
						if (multiFileSessionSent || (allPdfs.FindAll(p => p.Versandtstatus == false).Count() > 0))
						{
							showOutputWindow = true;
						}
						break;

					case "always":
					default:
						if (allPdfs.Count > 0)
						{
							showOutputWindow = true;
						}
						break;
				}

				// Hot-folder sessions (folders ending in _hotfolder) run unattended: the hot folder mails its own report.
				if (showOutputWindow && allPdfs.Exists(p => !p.SessionName.EndsWith("_hotfolder")))
				{
					OutputWindow outputWindow = new OutputWindow(windowProperties, currentUserInfo?.Email);
					outputWindow.ShowDialog();

					if (outputWindow.settingsChanged == true)
					{
						settingsChanged = true;
						Settings.Default.Save();
					}
				}

				// Löschen der PDF-Dateien.
				foreach (PdfStatus p in allPdfs)
				{
					try
					{
						// Every PDF in the summary is deleted, whether it was sent or not. Delete
						// errors are swallowed, so one locked file does not stop the rest.
						File.Delete(p.Fullname);
					}
					catch
					{
						// Nothing to do.
					}
				}
			}
			else
			{
				OutputWindow outputWindow = new OutputWindow(new OutputWindow.Properties(), currentUserInfo?.Email);
				outputWindow.ShowDialog();

				if (outputWindow.settingsChanged == true)
				{
					settingsChanged = true;
					Settings.Default.Save();
				}
			}

			log.Info("Beende Anwendung.");
			Close();
		}

		/// <summary>
		/// The branding is loaded before SetUi so the controls are styled from it.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			currentBranding = LoadBranding();

			SetUi();
		}

		private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// These width thresholds apply only when the fax feature is on. The abort button
			// disappears below 1230 pixels. The portal button disappears below 1350 pixels, but
			// only while the update button is visible. For example, at a width of 1300 the abort
			// button shows and the portal button hides.
			if (!featureFaxEnabled)
			{
				return;
			}

			buttonSendAbort.Visibility = this.ActualWidth < 1230 ? Visibility.Collapsed : Visibility.Visible;

			if (buttonUpdate.Visibility == Visibility.Collapsed)
			{
				return;
			}

			buttonPortal.Visibility = this.ActualWidth < 1350 ? Visibility.Collapsed : Visibility.Visible;
		}

		private void Window_ContentRendered(object sender, EventArgs e)
		{
			if (Arguments.Modus == Argument.Workflow.Manual ||
				Arguments.Modus == Argument.Workflow.Validate)
			{
				// Setting Topmost on and straight off brings the window to the front without
				// keeping it above other windows.
				Activate();
				Topmost = true;
				Topmost = false;
				pdfViewerDocument.Focus();

				try
				{
					// Registry.GetValue returns null when the key does not exist. In that case the
					// second key under the local machine is tried, and the path found becomes the
					// folder of updater.exe.
					object path = Registry.GetValue(@"HKEY_CURRENT_USER\Software\lorbeVel\lorbeVel digiBrief Client", "Path", "");

					if (path == null)
					{
						path = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\lorbeVel\lorbeVel E-POST Client", "Path", "");
					}

					if (path != null)
					{
						updaterFilename = Path.Combine(path.ToString(), "updater.exe");
					}
					else
					{
						log.Error(@"Registry Keys HKEY_CURRENT_USER|HKEY_LOCAL_MACHINE\Software\lorbeVel\lorbeVel digiBrief Client\Path nicht gefunden.");
					}				
				}
				catch (Exception e2)
				{
					log.Debug(@"Fehler beim Lesen Registry HKEY_CURRENT_USER|HKEY_LOCAL_MACHINE\Software\lorbeVel\lorbeVel digiBrief Client\Path", e2);
				}

				// Login happens before the PDFs from the command line are loaded into documents.
				lorbeVelLogin();

				LoadPdfFilesAsDocuments(Arguments.PdfsToLoad, false);

				installFoundUpdate = false;
				if (coreServiceLoggedIn && currentUserInfo != null)
				{
					List<string> roles = new List<string>();
					roles.AddRange(RoleNames.Group[RoleNames.Level.Admins]);
					roles.Add("CompanyUserUpdatesAllowed");
					if (UserHasRole(currentUserInfo, roles) && installFoundUpdate == true)
					{
						buttonUpdate.Visibility = Visibility.Visible;
					}
				}
				installFoundUpdate = false;
			}
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// In Manual mode with unsent documents and the alert enabled, closing needs
			// confirmation. Yes shows a summary of every document with its collected error
			// messages plus a closing note; No cancels the close.
			if (Businesslogic.Document.DocumentsToProceed(documents) > 0 &&
				Arguments.Modus == Argument.Workflow.Manual &&
				!Settings.Default.NoAlertOnClose)
			{
				if (MessageBox.Show("Es wurden noch nicht alle Dokumente versendet!\n\nlorbeVel beenden?", "lorbeVel beenden?", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No) == MessageBoxResult.Yes)
				{
					// Output-Window für alle versandtenNichtversandten Dokumente anzeigen!!!
					List<PdfStatus> allPdfs = new List<PdfStatus>();
					foreach (Businesslogic.Document doc in documents)
					{
						PdfStatus pdfStatus = new PdfStatus(doc.Id, doc.PdfFilename, "Einzelbriefversand");
						List<string> infos = new List<string>();
						infos.AddRange(doc.GetErrorMessages(Businesslogic.Document.ErrorSources.AddressParsing));
						infos.AddRange(doc.GetErrorMessages(Businesslogic.Document.ErrorSources.AdressValidation));
						infos.AddRange(doc.GetErrorMessages(Businesslogic.Document.ErrorSources.PdfValidation));
						infos.AddRange(doc.GetErrorMessages(Businesslogic.Document.ErrorSources.Custom));
						infos.Add("Abbruch durch Benutzer (Client beendet ohne Versand).");
						string infosString = String.Join(" ", infos);
						pdfStatus.SetPdfStatus(doc.Flags.IsSent, null, infosString, DateTime.Now);
						allPdfs.Add(pdfStatus);
					}

					OutputWindow.Properties windowProperties = new OutputWindow.Properties
					{
						Title = "Versand-Abschluss",
						Info0 = "",
						Info1 = "Die folgenden Dateien wurden versandt:",
						Info2 = "Die folgenden Dateien wurden nicht versandt:",
						pdfsList = allPdfs
					};
					OutputWindow outputWindow = new OutputWindow(windowProperties, currentUserInfo?.Email);
					outputWindow.ShowDialog();

					if (outputWindow.settingsChanged == true)
					{
						settingsChanged = true;
						Settings.Default.Save();
					}
					DocumentRemoveAll();
				}
				else
				{
					e.Cancel = true;
				}
			}

			if (!e.Cancel)
			{
				// Color and duplex are saved as the user's last values only when they were not
				// locked by session parameters.
				if (Arguments.Modus == Argument.Workflow.Manual &&
					Settings.Default.ColorDuplexLastValues)
				{
					if (!Arguments.ColorArgumentLocked)
					{
						Settings.Default.Color = Arguments.Color;
					}
					if (!Arguments.DuplexArgumentLocked)
					{
						Settings.Default.Duplex = Arguments.Duplex;
					}
					Settings.Default.Save();
				}

				RemoveLockFromSessionFolder();

				// Temporary input files are deleted only while removeTempPdfs is set.
				// buttonSendDocumentsAll_Click clears the flag after deleting them, so they are
				// not deleted twice.
				if (Arguments.removeTempPdfs)
				{
					try
					{
						File.Delete(Arguments.PsFilename);
					}
					catch
					{
						log.Warn("Fehler beim Löschen der temporären Dateien (psFile).");
					}
					try
					{
						File.Delete(Arguments.PdfToLoadFullname);
					}
					catch
					{
						log.Warn("Fehler beim Löschen der temporären Dateien (pdfFile).");
					}
				}

				installFoundUpdate = false;
				if (installFoundUpdate && File.Exists(updaterFilename))
				{
					Process.Start(new ProcessStartInfo(updaterFilename, "/checknow"));
				}

				if (coreServiceLoggedIn)
				{
					DocumentRemoveAll();
					LogoutFromCoreSystem();
				}
			}
		}

		private void Window_Drop(object sender, DragEventArgs e)
		{
			// Drop data under "FileDrop" is read as an array of file paths, and all of them are
			// loaded as documents.
			var droppedItems = e.Data.GetData("FileDrop");

			if (droppedItems != null)
			{
				Activate();
				List<string> newPdfsList = (droppedItems as string[]).ToList();
				LoadPdfFilesAsDocuments(newPdfsList, true);
			}
		}

		private void buttonlorbeVelLogin_Click(object sender, RoutedEventArgs e)
		{
			// The button toggles the login: it logs out first. If still logged in afterwards, it
			// stops; otherwise it asks for new credentials.
			if (coreServiceLoggedIn)
			{
				LogoutFromCoreSystem();
			}

			if (coreServiceLoggedIn)
			{
				return;
			}

			log.Info("Frage lorbeVel Zugangsdaten ab.");

			var credentials = new Credentials
			{
				Username = "",
				Password = "",
				SaveOptionValue = false
			};

			var properties = new EnterCredentialsWindow.Properties
			{
				Title = "lorbeVel Anmeldung",
				Info = "Bitte geben Sie Ihre lorbeVel Zugangsdaten ein:",
				SaveOption = true
			};

			var enterCredentials = new EnterCredentialsWindow(credentials, properties);
			enterCredentials.ShowDialog();

			if (enterCredentials.Cancelled)
			{
				log.Info("Vom Benutzer abgebrochen.");
				return;
			}

			log.Info("Login mit Benutzer: " + enterCredentials.Credentials.Username);
			LoginToCoreSystem(enterCredentials.Credentials);
			CoreServiceShowMessages();
		}

		private void buttonSendDocumentsAll_Click(object sender, RoutedEventArgs e)
		{
			if (documents.Count == 0)
			{
				return;
			}

			// Validate mode only checks documents, so sending is refused with a notice.
			if (Arguments.Modus == Argument.Workflow.Validate)
			{
				MessageBox.Show("Die Prüfung war erfolgreich. Der Versand des Dokuments ist im Prüfmodus nicht möglich." + Environment.NewLine + Environment.NewLine + "Bitte schließen Sie den Client.",
								"lorbeVel: Information",
								MessageBoxButton.OK);

				return;
			}

			if (postalOutBoxWindow != null)
			{
				// Turning off hide-on-close makes the Close call really close the outbox window
				// instead of hiding it.
				postalOutBoxWindow.SetClosingBehaviorHide(false);
				postalOutBoxWindow.Close();
				postalOutBoxWindow = null;
			}

			Hide();

			// The window is hidden before the session is created, and it closes afterwards only if
			// processIsClosing is set.
			CreateSessionFromDocuments();
			if (Arguments.removeTempPdfs)
			{
				try
				{
					File.Delete(Arguments.PsFilename);
				}
				catch
				{
					log.Warn("Fehler beim Löschen der temporären Dateien (psFile).");
				}
				try
				{
					File.Delete(Arguments.PdfToLoadFullname);
				}
				catch
				{
					log.Warn("Fehler beim Löschen der temporären Dateien (pdfFile).");
				}

				Arguments.removeTempPdfs = false;
			}

			if (processIsClosing)
			{
				Close();
			}
		}

		private void buttonSendDocumentAsFax_Click(object sender, RoutedEventArgs e)
		{
			// Fax sending takes exactly one loaded document; with none or several documents the
			// click does nothing.
			if (documents.Count != 1)
			{
				return;
			}

			if (Arguments.Modus == Argument.Workflow.Validate)
			{
				MessageBox.Show("Die Prüfung war erfolgreich. Der Versand des Dokuments ist im Prüfmodus nicht möglich." + Environment.NewLine + Environment.NewLine + "Bitte schließen Sie den Client.",
								"lorbeVel: Information",
								MessageBoxButton.OK);
				return;
			}

			if (postalOutBoxWindow != null)
			{
				postalOutBoxWindow.SetClosingBehaviorHide(false);
				postalOutBoxWindow.Close();
				postalOutBoxWindow = null;
			}

			FaxWindow faxWindow = new FaxWindow(openApiService,	coreSystemInfo,	coreSystemPublicKey,	currentOutputInfo,	currentDocument, featureFaxXqEnabled);

			faxWindow.ShowDialog();

			try
			{
				// The billing info is refreshed by waiting synchronously on the call. Failures
				// keep the previous value, which the UI refresh below then displays.
				currentCompanyBillingInfo = openApiService.GetCompanyBillingInfoAsync().Result;
			}
			catch
			{
				// Ignore
			}

			DocumentUiRefresh(currentDocument);
		}

		private void buttonSendAbort_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
		#endregion Eventhandling
	}
}
