using Plugin.Connectivity;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Vallaza.Models
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class called_view : PopupPage
	{
		SQLite.SQLiteAsyncConnection _connection;

		/// <summary>
		/// Окно заказа входящего звонка
		/// </summary>
		public called_view()
		{
			InitializeComponent();
			//Подключение к базе данных
			_connection = Xamarin.Forms.DependencyService.Get<App.ISQLiteConnector>().GetConnection();
			//Выбор экранного окна
			this.button_call.IsVisible = true;
			this.telephone.IsVisible = false;
			this.text.Margin = new Thickness(0, 0, 0, 0);
			//Кнопки
			this.ostavit.IsVisible = false;
			this.zacaz.IsVisible = true;
			// Выбор типа связи
			text.Text = "Какой способ вам удобен?";
		}

		protected async override void OnAppearing()
		{
			// Загрузка информации из бд
			await RefreshDataAccount();
		}

		/// <summary>
		/// Закрытие окна
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void Close(object sender, EventArgs args)
		{
			Navigation.PopPopupAsync();
		}

		/// <summary>
		/// Позвонить через свое приложение
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		[Obsolete]
		private async void called(object sender, EventArgs args)
		{
			await Task.Delay(100);
			// The stored "phone_call" value must be a full URI such as a tel: link. The default
			// "0" is not an absolute URI, so the Uri constructor throws.
			Device.OpenUri(new Uri(Preferences.Get("phone_call", "0")));
		}

		/// <summary>
		/// После нажатия 1 кнопки
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private async void Back_called(object sender, EventArgs args)
		{
			await Task.Delay(100);
			//Убираем фрейм заказать звонок
			text.Text = "Введите номер для связи!";

			//Включаем Вторую часть окна - прийдется заполнить контактый телефон
			button_call.IsVisible = false;
			telephone.IsVisible = true;
			ostavit.IsVisible = true;
			zacaz.IsVisible = false;
		}

		/// <summary>
		/// Второе меню - Заказ звонка с контактным номером
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private async void Ostavit_called(object sender, EventArgs args)
		{
			await Task.Delay(100);
			//Изменение полей
			this.text.Text = "Спасибо за обращение! До связи!";
			this.text.FontSize = 20;
			this.text.Margin = new Thickness(0,0,0,20);

			//Кнопки
			this.button_call.IsVisible = false;
			this.telephone.IsVisible = false;
			this.ostavit.IsVisible = false;
			this.zacaz.IsVisible = false;

			// The request is sent only when the device reports a connection. Offline, the
			// thank-you text is still shown and nothing is queued.
			var isConnection = CrossConnectivity.Current.IsConnected
				? 1
				: 0;

			if (isConnection == 1)
			{
				//Передача через обратный запрос
				var connection = Xamarin.Forms.DependencyService.Get<App.ISQLiteConnector>().GetConnection();

				try
				{
					// The base address comes from preferences. If it is unset, the address is just
					// the relative path, and the resulting exception is swallowed below.
					var url_main = (Preferences.Get("link_main", "")) +
								   ("/application/Add_called.php?K_E_Y=YOUR_API_KEY&endatas=0");
					var avt = Preferences.Get("avtorization", "1");
					var wc = new WebClient();

					var contact = CContact.Text;
					wc.Headers["Content-Type"] = "application/x-www-form-urlencoded";
					wc.Encoding = System.Text.Encoding.UTF8;

					string datas;
					// A null field is sent as an empty contact. The value is escaped so '+' and
					// '(' survive the form encoding.
					datas = "contact=" + Uri.EscapeDataString(contact ?? string.Empty);
					var responce = wc.UploadString(url_main, "POST", datas);
				}
				catch (System.Exception)
				{
					// ignored
				}
			}
		}

		/// <summary>
		/// Загрузка информации из бд
		/// </summary>
		/// <returns></returns>
		private async Task RefreshDataAccount()
		{
			try
			{
				// Blocks the calling thread on the async query with .Result instead of awaiting
				// it. Any failure, including an empty result source, is swallowed, and the
				// prefilled "+7(" from the markup stays.
				List<Account> tableAccount = _connection.QueryAsync<Account>("select * from account").Result;
				if (tableAccount.Count > 0)
				{
					// Only the first account row is used. With no rows the field keeps the markup
					// default "+7(".
					CContact.Text = tableAccount[0].Contact;
				}
			}
			catch (System.Exception)
			{
				// ignored
			}
		}
	}
}
